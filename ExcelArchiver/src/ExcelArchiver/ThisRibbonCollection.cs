/*
 * Exposes the Ribbon1 instance of this add-in through the VSTO ribbon collection, which looks the
 * ribbon up by type on each access.
 */
namespace ExcelArchiver
{
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
    internal sealed class ThisRibbonCollection : Microsoft.Office.Tools.Ribbon.RibbonCollectionBase
    {
        internal ThisRibbonCollection(Microsoft.Office.Tools.Ribbon.RibbonFactory factory)
            : base(factory)
        {
        }

        internal Ribbon1 Ribbon1
        {
            get
            {
                return this.GetRibbon<Ribbon1>();
            }
        }
    }
}
