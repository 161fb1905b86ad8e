/*
 * Connects Excel's workbook events to the shared Office add-in object. Startup reads the
 * configuration for this assembly, runs the shared add-in's own startup and then attaches the save
 * and activation handlers. Shutdown and each event handler forward to the matching method of the
 * shared add-in.
 */
using Microsoft.Office.Interop.Excel;
using OfficeArchiver;
using System;
using System.Reflection;

namespace ExcelArchiver
{
	public partial class ThisAddIn
	{
		/// <summary>
		/// Created with the add-in, before the ribbon loads and subscribes to it.
		/// </summary>
		internal IOfficeAddIn<Workbook> AddIn { get; } = ExcelAddIn.Create();

		private void ThisAddIn_Startup(object sender, EventArgs e)
		{
			// The configuration is read before the add-in's startup looks at it.
			OfficeAddIn<Workbook>.InitConfiguration(Assembly.GetExecutingAssembly());
			// This runs before the three workbook handlers are attached, so the shared add-in has
			// started before any save or activation reaches it.
			AddIn.ThisAddIn_Startup(sender, e);
			Application.WorkbookBeforeSave += Application_WorkbookBeforeSave;
			Application.WorkbookAfterSave += Application_WorkbookAfterSave;
			Application.WorkbookActivate += Application_WorkbookActivate;
		}

		private void ThisAddIn_Shutdown(object sender, EventArgs e)
		{
			AddIn.ThisAddIn_Shutdown(sender, e);
		}

		private void Application_WorkbookBeforeSave(Workbook Wb, bool SaveAsUI, ref bool Cancel)
		{
			// Cancel is passed by reference, so the shared add-in can stop Excel's save.
			AddIn.Application_BeforeSave(Wb, SaveAsUI, ref Cancel);
		}

		private void Application_WorkbookAfterSave(Workbook Wb, bool Success)
		{
			AddIn.Application_AfterSave(Wb, Success);
		}

		private void Application_WorkbookActivate(Workbook Wb)
		{
			AddIn.Application_DocChange(Wb);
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
