namespace PdfDistributor {
  partial class Ribbon1 : Microsoft.Office.Tools.Ribbon.RibbonBase {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    public Ribbon1()
        : base(Globals.Factory.GetRibbonFactory()) {
      InitializeComponent();
    }

    #region Component Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      this.rtAddIns = this.Factory.CreateRibbonTab();
      this.rgFennoZo = this.Factory.CreateRibbonGroup();
      this.rbDistribute = this.Factory.CreateRibbonButton();
      this.rbOptions = this.Factory.CreateRibbonButton();
      this.rtAddIns.SuspendLayout();
      this.rgFennoZo.SuspendLayout();
      this.SuspendLayout();
      // 
      // rtAddIns
      // 
      this.rtAddIns.ControlId.ControlIdType = Microsoft.Office.Tools.Ribbon.RibbonControlIdType.Office;
      this.rtAddIns.Groups.Add(this.rgFennoZo);
      this.rtAddIns.Label = "TabAddIns";
      this.rtAddIns.Name = "rtAddIns";
      // 
      // rgFennoZo
      // 
      this.rgFennoZo.Items.Add(this.rbDistribute);
      this.rgFennoZo.Items.Add(this.rbOptions);
      this.rgFennoZo.Label = "FennoZo";
      this.rgFennoZo.Name = "rgFennoZo";
      // 
      // rbDistribute
      // 
      this.rbDistribute.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
      this.rbDistribute.Label = "Split and Distribute";
      this.rbDistribute.Name = "rbDistribute";
      this.rbDistribute.ShowImage = true;
      this.rbDistribute.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.rbDistribute_Click);
      // 
      // rbOptions
      // 
      this.rbOptions.Label = "Distributor Options...";
      this.rbOptions.Name = "rbOptions";
      this.rbOptions.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.rbOptions_Click);
      // 
      // Ribbon1
      // 
      this.Name = "Ribbon1";
      this.RibbonType = "Microsoft.Word.Document";
      this.Tabs.Add(this.rtAddIns);
      this.Load += new Microsoft.Office.Tools.Ribbon.RibbonUIEventHandler(this.Ribbon1_Load);
      this.rtAddIns.ResumeLayout(false);
      this.rtAddIns.PerformLayout();
      this.rgFennoZo.ResumeLayout(false);
      this.rgFennoZo.PerformLayout();
      this.ResumeLayout(false);
    }

    #endregion

    internal Microsoft.Office.Tools.Ribbon.RibbonTab rtAddIns;
    internal Microsoft.Office.Tools.Ribbon.RibbonGroup rgFennoZo;
    internal Microsoft.Office.Tools.Ribbon.RibbonButton rbDistribute;
    internal Microsoft.Office.Tools.Ribbon.RibbonButton rbOptions;
  }
}
