/*
 * Wraps an Excel workbook as a plugin object whose document properties are read lazily and cached.
 * Save and Export are routed through the current add-in, so its save-suppression flag applies.
 */
using PluginArchiver;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using OfficeArchiver;
using log4net;

namespace ExcelArchiver
{
	internal class ExcelObject : OpenXObject<Workbook>
	{
		private static readonly ILog log;

		static ExcelObject() { log = LogManager.GetLogger(typeof(ExcelObject)); }

		protected override DocumentProperties Properties => properties = properties ?? doc.CustomDocumentProperties;

		protected override DocumentProperties BuiltinProperties => builtinProperties = builtinProperties ?? doc.BuiltinDocumentProperties;

		protected ExcelObject(Workbook doc, bool readOnly = true) : base(doc, readOnly) { }

		public static IPluginObject Create(Workbook doc, bool readOnly = true) { return new ExcelObject(doc, readOnly); }

		public override string Uri => doc.FullName;

		/// <summary>
		/// An empty Path, as on a workbook not yet written to disk, makes this false even when
		/// Excel's Saved flag is set.
		/// </summary>
		public override bool Saved => doc.Saved && !string.IsNullOrWhiteSpace(doc.Path);

		public override void Export(object path, string extension = null)
		{
			log.DebugFormat("path: {0}, extension: {1}", path, extension);
			Globals.ThisAddIn.AddIn.Export(doc, path, extension);
		}

		public override bool Save()
		{
			log.DebugFormat("Uri: {0}", Uri);
			return Globals.ThisAddIn.AddIn.Save(doc);
		}
	}
}
