/*
 * Adapts the generic Office add-in base to Excel workbooks by supplying the per-workbook plugin
 * object, sync folder and title, and by performing saves and exports. An inSave flag keeps these
 * internal saves from triggering the AfterSave handling.
 */
using Microsoft.Office.Interop.Excel;
using OfficeArchiver;
using PluginArchiver;
using PluginArchiver.Configuration;
using Tools.Utilities.Util;
using System.Runtime.InteropServices;

namespace ExcelArchiver
{
	public class ExcelAddIn : OfficeAddIn<Workbook>
	{
		private ExcelAddIn() : base() { }

		public static IOfficeAddIn<Workbook> Create() { return new ExcelAddIn(); }

		protected override IPluginObject GetPluginObject(Workbook doc, bool readOnly = true) { return ExcelObject.Create(doc, readOnly); }

		/// <summary>
		/// Set only around the add-in's own Save and Export calls, so Application_AfterSave can
		/// ignore the save events they raise.
		/// </summary>
		private bool inSave;

		protected override SyncFolder GetSyncFolder(Workbook doc) { return SyncConfiguration.GetCurrent(true, true).GetSyncFolder(doc.FullName.GetParentPath(1)); }

		protected override string GetTitle(Workbook doc) { return doc.Name; }

		public override bool Save(Workbook doc)
		{
			inSave = true;
			try
			{
				doc.Save();
				return true;
			}
			catch (COMException e)
			{
				// Only this one COM error code is swallowed, which makes Save return false; any
				// other COM error propagates.
				if (e.ErrorCode != -2146824090) throw;
			}
			finally
			{
				inSave = false;
			}
			return false;
		}

		public override void Export(Workbook doc, object path, string extension = null)
		{
			if (string.IsNullOrWhiteSpace(extension))
			{
				var originalPath = doc.FullName;
				inSave = true;
				try
				{
					doc.SaveAs(path, AddToMru: false);
					// The second SaveAs puts the workbook back on its original file, and alerts
					// are off so Excel does not prompt about replacing it.
					doc.Application.DisplayAlerts = false;
					doc.SaveAs(originalPath, AddToMru: false);
				}
				finally
				{
					doc.Application.DisplayAlerts = true;
					inSave = false;
				}
			}
			else doc.ExportAsFixedFormat(
				extension.IsXps()
					? XlFixedFormatType.xlTypeXPS
					: XlFixedFormatType.xlTypePDF,
				(string)path,
				IncludeDocProperties: true
			);
		}

		public override void Application_AfterSave(Workbook Doc, bool Success)
		{
			if (inSave) return;
			if (Success) AfterSave(Doc);
		}
	}
}
