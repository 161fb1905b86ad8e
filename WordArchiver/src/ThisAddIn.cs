using Microsoft.Office.Interop.Word;
using OfficeArchiver;
using System;
using System.Reflection;

namespace WordArchiver
{
    public partial class ThisAddIn
    {
        /// <summary>
        /// Created with the add-in, before the ribbon loads and subscribes to it.
        /// </summary>
        internal IOfficeAddIn<Document> AddIn { get; } = WordAddIn.Create();

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            // The configuration is read before the add-in's startup looks at it.
            OfficeAddIn<Document>.InitConfiguration(Assembly.GetExecutingAssembly());
            AddIn.ThisAddIn_Startup(sender, e);
            Application.DocumentBeforeSave += Application_DocumentBeforeSave;
            Application.DocumentChange += Application_DocumentChange;
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            AddIn.ThisAddIn_Shutdown(sender, e);
        }

        private void Application_DocumentBeforeSave(Document Doc, ref bool SaveAsUI, ref bool Cancel)
        {
            AddIn.Application_BeforeSave(Doc, SaveAsUI, ref Cancel);
        }

        /// <summary>
        /// DocumentChange names no document: the active one is passed.
        /// </summary>
        private void Application_DocumentChange()
        {
            AddIn.Application_DocChange(Application.ActiveDocument);
        }

        #region VSTO generated code

        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
            this.Shutdown += new System.EventHandler(ThisAddIn_Shutdown);
        }

        #endregion
    }
}
