// Stand-in for the Excel interop library (Microsoft.Office.Interop.Excel): the application with its
// active workbook, the save and activation events, and the workbook's members that the add-ins
// call. A workbook is a plain file with its properties beside it (Documents.cs). Save and SaveAs
// raise WorkbookBeforeSave, whose Cancel stops the save, and then WorkbookAfterSave.
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlFixedFormatType { xlTypePDF, xlTypeXPS }

    public delegate void AppEvents_WorkbookBeforeSaveEventHandler(Workbook Wb, bool SaveAsUI, ref bool Cancel);
    public delegate void AppEvents_WorkbookAfterSaveEventHandler(Workbook Wb, bool Success);
    public delegate void AppEvents_WorkbookActivateEventHandler(Workbook Wb);

    public class Application : IDocumentHost
    {
        /// <summary>Null when no workbook is open, as in Excel.</summary>
        public Workbook ActiveWorkbook { get; private set; }
        /// <summary>Whether Excel would ask before overwriting a file; the stand-in never asks.</summary>
        public bool DisplayAlerts { get; set; } = true;

        public event AppEvents_WorkbookBeforeSaveEventHandler WorkbookBeforeSave;
        public event AppEvents_WorkbookAfterSaveEventHandler WorkbookAfterSave;
        public event AppEvents_WorkbookActivateEventHandler WorkbookActivate;

        /// <summary>Writes the workbook to path (null: its own file) unless a WorkbookBeforeSave handler cancels.</summary>
        internal void Save(Workbook workbook, bool saveAsUI, string path)
        {
            var cancel = false;
            WorkbookBeforeSave?.Invoke(workbook, saveAsUI, ref cancel);
            if(cancel)
                return;
            workbook.Write(path);
            WorkbookAfterSave?.Invoke(workbook, true);
        }

        void IDocumentHost.Open(string file)
        {
            ActiveWorkbook = new Workbook(this, file);
            WorkbookActivate?.Invoke(ActiveWorkbook);
        }

        void IDocumentHost.Save() => ActiveWorkbook.Save();
    }

    public class Workbook : PlainDocument
    {
        internal Workbook(Application application, string file) : base(file, "Book1") => Application = application;

        public Application Application { get; }
        public DocumentProperties CustomDocumentProperties => custom;
        public DocumentProperties BuiltinDocumentProperties => builtIn;

        /// <summary>A new workbook asks for its file (SaveAsUI); the stand-in's answer is the file it was opened from.</summary>
        public void Save() => Application.Save(this, Path == "", null);

        public void SaveAs(object Filename, object AddToMru = null) => Application.Save(this, false, (string)Filename);

        public void ExportAsFixedFormat(XlFixedFormatType Type, object Filename = null, object Quality = null, object IncludeDocProperties = null)
            => Export((string)Filename, Type == XlFixedFormatType.xlTypeXPS, IncludeDocProperties is true);
    }
}
