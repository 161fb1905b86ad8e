namespace PdfDistributor {
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "10.0.0.0")]
  internal sealed class ThisRibbonCollection : Microsoft.Office.Tools.Ribbon.RibbonCollectionBase {
    internal ThisRibbonCollection(global::Microsoft.Office.Tools.Ribbon.RibbonFactory factory) : base(factory) {
    }

    internal PdfDistributor.Ribbon1 Ribbon1 {
      get {
        return this.GetRibbon<PdfDistributor.Ribbon1>();
      }
    }
  }
}
