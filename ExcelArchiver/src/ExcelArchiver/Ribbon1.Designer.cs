namespace ExcelArchiver
{
    partial class Ribbon1 : Microsoft.Office.Tools.Ribbon.RibbonBase
    {
        private System.ComponentModel.IContainer components = null;

        public Ribbon1()
            : base(Globals.Factory.GetRibbonFactory())
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.rtHome = this.Factory.CreateRibbonTab();
            this.rgFennoZo = this.Factory.CreateRibbonGroup();
            this.rbArchive = this.Factory.CreateRibbonButton();
            this.rtAddIns = this.Factory.CreateRibbonTab();
            this.rgFennoZo2 = this.Factory.CreateRibbonGroup();
            this.rbOptions = this.Factory.CreateRibbonButton();
            this.rbUserSettings = this.Factory.CreateRibbonButton();
            this.rtHome.SuspendLayout();
            this.rgFennoZo.SuspendLayout();
            this.rtAddIns.SuspendLayout();
            this.rgFennoZo2.SuspendLayout();
            this.SuspendLayout();
            // 
            // rtHome
            // 
            this.rtHome.ControlId.ControlIdType = Microsoft.Office.Tools.Ribbon.RibbonControlIdType.Office;
            this.rtHome.ControlId.OfficeId = "TabHome";
            this.rtHome.Groups.Add(this.rgFennoZo);
            this.rtHome.Label = "TabHome";
            this.rtHome.Name = "rtHome";
            this.rtHome.Tag = "rtHome";
            // 
            // rgFennoZo
            // 
            this.rgFennoZo.Items.Add(this.rbArchive);
            this.rgFennoZo.Label = "FennoZo";
            this.rgFennoZo.Name = "rgFennoZo";
            this.rgFennoZo.Position = this.Factory.RibbonPosition.BeforeOfficeId("GroupClipboard");
            // 
            // rbArchive
            // 
            this.rbArchive.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.rbArchive.Image = global::ExcelArchiver.Properties.Resources.Documents_Add_107fc9;
            this.rbArchive.Label = "Send to EvraVia";
            this.rbArchive.Name = "rbArchive";
            this.rbArchive.ShowImage = true;
            this.rbArchive.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.rbArchive_Click);
            // 
            // rtAddIns
            // 
            this.rtAddIns.ControlId.ControlIdType = Microsoft.Office.Tools.Ribbon.RibbonControlIdType.Office;
            this.rtAddIns.Groups.Add(this.rgFennoZo2);
            this.rtAddIns.Label = "TabAddIns";
            this.rtAddIns.Name = "rtAddIns";
            // 
            // rgFennoZo2
            // 
            this.rgFennoZo2.Items.Add(this.rbOptions);
            this.rgFennoZo2.Items.Add(this.rbUserSettings);
            this.rgFennoZo2.Label = "FennoZo";
            this.rgFennoZo2.Name = "rgFennoZo2";
            // 
            // rbOptions
            // 
            this.rbOptions.Label = "Archiving Options...";
            this.rbOptions.Name = "rbOptions";
            this.rbOptions.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.rbOptions_Click);
            // 
            // rbUserSettings
            // 
            this.rbUserSettings.Label = "User Settings...";
            this.rbUserSettings.Name = "rbUserSettings";
            this.rbUserSettings.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.rbUserSettings_Click);
            // 
            // Ribbon1
            // 
            this.Name = "Ribbon1";
            this.RibbonType = "Microsoft.Excel.Workbook";
            this.Tabs.Add(this.rtHome);
            this.Tabs.Add(this.rtAddIns);
            this.Load += new Microsoft.Office.Tools.Ribbon.RibbonUIEventHandler(this.Ribbon1_Load);
            this.rtHome.ResumeLayout(false);
            this.rtHome.PerformLayout();
            this.rgFennoZo.ResumeLayout(false);
            this.rgFennoZo.PerformLayout();
            this.rtAddIns.ResumeLayout(false);
            this.rtAddIns.PerformLayout();
            this.rgFennoZo2.ResumeLayout(false);
            this.rgFennoZo2.PerformLayout();
            this.ResumeLayout(false);
        }

        internal Microsoft.Office.Tools.Ribbon.RibbonTab rtHome;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup rgFennoZo;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton rbArchive;
        internal Microsoft.Office.Tools.Ribbon.RibbonTab rtAddIns;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup rgFennoZo2;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton rbOptions;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton rbUserSettings;
    }
}
