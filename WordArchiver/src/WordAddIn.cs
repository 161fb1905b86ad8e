using Microsoft.Office.Interop.Word;
using OfficeArchiver;
using PluginArchiver;
using PluginArchiver.Configuration;
using System.Runtime.InteropServices;
using Tools.Utilities.Util;

namespace WordArchiver
{
    public class WordAddIn : OfficeAddIn<Document>
    {
        private WordAddIn() : base() { }

        public static IOfficeAddIn<Document> Create() { return new WordAddIn(); }

        protected override IPluginObject GetPluginObject(Document doc, bool readOnly = true) { return WordObject.Create(doc, readOnly); }

        /// <summary>
        /// Set while the add-in saves the document itself, so that the save events it raises do
        /// not start archiving again.
        /// </summary>
        private bool inSave;

        /// <summary>
        /// The sync folder is looked up from the document's parent path.
        /// </summary>
        protected override SyncFolder GetSyncFolder(Document doc) { return SyncConfiguration.GetCurrent(true, true).GetSyncFolder(doc.FullName.GetParentPath(1)); }

        protected override string GetTitle(Document doc) { return doc.Name; }

        public override bool Save(Document doc)
        {
            inSave = true;
            try
            {
                doc.Save();
                return true;
            }
            catch (COMException e)
            {
                // Word's "command failed" (a cancelled save) makes Save report false; any other
                // COM failure is rethrown.
                if (e.ErrorCode != -2146824090) throw;
            }
            finally
            {
                inSave = false;
            }
            return false;
        }

        public override void Export(Document doc, object path, string extension = null)
        {
            if (string.IsNullOrWhiteSpace(extension))
            {
                var originalPath = doc.FullName;
                inSave = true;
                try
                {
                    // SaveAs2 switches the open document to the copy, so it is saved back under its
                    // former name.
                    doc.SaveAs2(path, AddToRecentFiles: false);
                    doc.SaveAs2(originalPath, AddToRecentFiles: false);
                }
                finally
                {
                    inSave = false;
                }
            }
            else doc.ExportAsFixedFormat(
                (string)path,
                extension.IsXps()
                    ? WdExportFormat.wdExportFormatXPS
                    : WdExportFormat.wdExportFormatPDF,
                IncludeDocProps: true
            );
        }

        /// <summary>
        /// Word has no after-save event: a save by the user is cancelled and done here instead,
        /// followed by archiving when the document lies in a sync folder. Saves by the add-in and
        /// Save As (whose file Word asks for) go on unchanged.
        /// </summary>
        public override void Application_BeforeSave(Document Doc, bool SaveAsUI, ref bool Cancel)
        {
            if (inSave || SaveAsUI) return;
            Cancel = true;
            BeforeSave(Doc);
        }
    }
}
