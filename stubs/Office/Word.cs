// Stand-in for the Word interop library (Microsoft.Office.Interop.Word): the application with its
// active document, the save and activation events, and the document's members that the add-ins
// call. A document is a plain file with its properties beside it (Documents.cs). Word has no
// after-save event; its Save and SaveAs2 raise DocumentBeforeSave, whose Cancel stops the save.
using System;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word
{
    public enum WdExportFormat { wdExportFormatPDF = 17, wdExportFormatXPS = 18 }
    public enum WdExportOptimizeFor { wdExportOptimizeForPrint, wdExportOptimizeForOnScreen }
    public enum WdExportRange { wdExportAllDocument, wdExportSelection, wdExportCurrentPage, wdExportFromTo }
    public enum WdExportItem { wdExportDocumentContent = 0, wdExportDocumentWithMarkup = 7 }
    public enum WdExportCreateBookmarks { wdExportCreateNoBookmarks, wdExportCreateHeadingBookmarks, wdExportCreateWordBookmarks }

    public delegate void ApplicationEvents4_DocumentBeforeSaveEventHandler(Document Doc, ref bool SaveAsUI, ref bool Cancel);
    public delegate void ApplicationEvents4_DocumentChangeEventHandler();

    public class Application : IDocumentHost
    {
        private Document activeDocument;

        /// <summary>Throws, as Word does, when no document is open.</summary>
        public Document ActiveDocument => activeDocument ?? throw new COMException("This command is not available because no document is open.", unchecked((int)0x800A1098));

        public event ApplicationEvents4_DocumentBeforeSaveEventHandler DocumentBeforeSave;
        public event ApplicationEvents4_DocumentChangeEventHandler DocumentChange;

        /// <summary>Writes the document to path (null: its own file) unless a DocumentBeforeSave handler cancels.</summary>
        internal void Save(Document document, bool saveAsUI, string path)
        {
            var cancel = false;
            DocumentBeforeSave?.Invoke(document, ref saveAsUI, ref cancel);
            if(!cancel)
                document.Write(path);
        }

        void IDocumentHost.Open(string file)
        {
            activeDocument = new Document(this, file);
            DocumentChange?.Invoke();
        }

        void IDocumentHost.Save() => ActiveDocument.Save();
    }

    public class Document : PlainDocument
    {
        internal Document(Application application, string file) : base(file, "Document1") => Application = application;

        public Application Application { get; }
        public DocumentProperties CustomDocumentProperties => custom;
        public DocumentProperties BuiltInDocumentProperties => builtIn;

        /// <summary>A new document asks for its file (SaveAsUI); the stand-in's answer is the file it was opened from.</summary>
        public void Save() => Application.Save(this, Path == "", null);

        public void SaveAs2(object FileName, object FileFormat = null, object LockComments = null, object Password = null, object AddToRecentFiles = null) => Application.Save(this, false, (string)FileName);

        public void ExportAsFixedFormat(string OutputFileName, WdExportFormat ExportFormat, bool OpenAfterExport = false, WdExportOptimizeFor OptimizeFor = WdExportOptimizeFor.wdExportOptimizeForPrint,
            WdExportRange Range = WdExportRange.wdExportAllDocument, int From = 1, int To = 1, WdExportItem Item = WdExportItem.wdExportDocumentContent, bool IncludeDocProps = false, bool KeepIRM = true,
            WdExportCreateBookmarks CreateBookmarks = WdExportCreateBookmarks.wdExportCreateNoBookmarks, bool DocStructureTags = true, bool BitmapMissingFonts = true, bool UseISO19005_1 = false)
            => Export(OutputFileName, ExportFormat == WdExportFormat.wdExportFormatXPS, IncludeDocProps);
    }
}
