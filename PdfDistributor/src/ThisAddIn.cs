/*
 * Loads the add-in's configuration and localized texts the first time InitConfiguration is called,
 * sending any failure to the log and to an error box. InternalStartup hooks up the empty Startup
 * and Shutdown handlers, and the designer's FinishInitialization calls it before OnStartup.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using log4net;
using PdfDistributor.Configuration;
using Tools.Utilities.Util;

namespace PdfDistributor {
  public partial class ThisAddIn {
    private static readonly ILog log = LogManager.GetLogger(typeof(PdfDistributor.ThisAddIn));

    private static bool initialized = false;

    /// <summary>
    /// Reads the add-in's "PdfDistributor.dll.config" once; the flag is set first, so a failed
    /// initialization is not retried.
    /// </summary>
    internal static void InitConfiguration() {
      if (initialized) return;
      initialized = true;
      try {
        var assembly = Assembly.GetExecutingAssembly();
        var assemblyName = assembly.GetName();
        SysInfoUtil.SysInfoObjects = new object[] { assemblyName, assemblyName.Version };
        // The config path is the assembly's CodeBase URI as a local path with ".config" appended,
        // e.g. "C:\a\PdfDistributor.dll" becomes "C:\a\PdfDistributor.dll.config".
        DistributorConfiguration.Initialize(new Uri(assembly.CodeBase).LocalPath + ".config", SysInfoUtil.EnvInfoArgs);
        var lang = PluginArchiver.Configuration.Configuration.Language;
        // When no neutral culture has the configured three-letter name (case-insensitive), culture
        // is null, and the resources then follow the current UI culture.
        var culture = CultureInfo.GetCultures(CultureTypes.NeutralCultures).FirstOrDefault(ci => string.Equals(ci.ThreeLetterISOLanguageName, lang, StringComparison.OrdinalIgnoreCase));
        PluginArchiverUI.Localization.Resources.Initialize(assembly, culture);
      } catch (Exception error) {
        log.Error(error);
        // The box is shown asynchronously, so a failed initialization does not block the caller.
        PluginArchiverUI.Util.AsyncDisplayError(error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
      }
    }

    private void ThisAddIn_Startup(object sender, EventArgs e) {
    }

    private void ThisAddIn_Shutdown(object sender, EventArgs e) {
    }

    #region VSTO generated code

    private void InternalStartup() {
      this.Startup += new System.EventHandler(ThisAddIn_Startup);
      this.Shutdown += new System.EventHandler(ThisAddIn_Shutdown);
    }

    #endregion
  }
}
