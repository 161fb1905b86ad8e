/*
 * Sets up the Excel ribbon that sends the active workbook to the archive and opens the options and
 * settings dialogs. On load it reads labels from the shared configuration and either hides the
 * archive controls or starts tracking the configuration. Tracking happens in two ways: add-in
 * folder-change events enable or disable the archive button, and a file watcher on the
 * configuration file re-evaluates whether the button group is shown. The button handlers only
 * forward to the add-in object.
 */
using log4net;
using Microsoft.Office.Tools.Ribbon;
using PluginArchiver.Configuration;
using PluginArchiver.Util;
using PluginArchiverUI;
using PluginArchiverUI.Localization;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace ExcelArchiver
{
    public partial class Ribbon1
    {
        /// <summary>
        /// Shared by every Ribbon1 instance.
        /// </summary>
        static ILog log = LogManager.GetLogger(typeof(Ribbon1));

        static string applicationProductKey = "applicationProduct";
        static string applicationSupplierKey = "applicationSupplier";

        /// <summary>
        /// Created only when the plugin is enabled at load, and kept in a field so it stays alive
        /// after load returns.
        /// </summary>
        private FileSystemWatcher fsWatcher;

        /// <summary>
        /// Runs once when Excel loads the ribbon.
        /// </summary>
        private void Ribbon1_Load(object sender, RibbonUIEventArgs e)
        {
            var sw = Stopwatch.StartNew();
            // Called outside the try block, so a failure here is neither logged nor shown by the
            // handler below.
            OfficeArchiver.OfficeAddIn<Microsoft.Office.Interop.Excel.Workbook>.InitConfiguration();
            try
            {
                rgFennoZo.Label = PluginArchiver.Configuration.Configuration.AppSettings[applicationSupplierKey];
                rgFennoZo2.Label = PluginArchiver.Configuration.Configuration.AppSettings[applicationSupplierKey];
                rbArchive.Label = Resources.Get("SEND_TO_FORMAT", PluginArchiver.Configuration.Configuration.AppSettings[applicationProductKey]);
                rbOptions.Label = Resources.Get("ARCHIVING_OPTIONS");

                // A null configuration means the plugin is disabled. Load then returns without
                // subscribing to folder changes or creating the watcher, and the User Settings
                // button stays visible.
                if (SyncConfiguration.GetCurrent(true, false) == null)
                {
                    log.Info("Plugin is disabled");
                    rbArchive.Visible = false;
                    rbOptions.Visible = false;
                    return;
                }
                Globals.ThisAddIn.AddIn.FolderChanged += ThisAddIn_FolderChanged;
                ToggleSendToButton(SyncConfiguration.GetCurrent(true, true));

                // Watches only the configuration file itself, by splitting its path into the
                // parent directory and the file-name filter.
                fsWatcher = new FileSystemWatcher(Tools.Utilities.Util.PathUtil.GetParentPath(PluginArchiver.Configuration.Configuration.configurationPath), Tools.Utilities.Util.PathUtil.GetFile(PluginArchiver.Configuration.Configuration.configurationPath));
                // Events stay off until the handler is attached and the filters are set.
                fsWatcher.EnableRaisingEvents = false;
                fsWatcher.IncludeSubdirectories = false;
                fsWatcher.NotifyFilter = NotifyFilters.LastWrite;
                fsWatcher.Changed += fsWatcher_Changed;
                fsWatcher.EnableRaisingEvents = true;
            }
            catch (Exception ex)
            {
                log.Error(ex);
                PluginArchiverUI.Util.AsyncDisplayError(ex, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            sw.Stop();
            log.InfoFormat("Finished Ribbon1_Load (sw.Elapsed.Milliseconds: {0})", sw.Elapsed.Milliseconds);
        }

        /// <summary>
        /// Expects a non-null configuration. The whole rgFennoZo group is shown only when an
        /// enabled profile has Default set.
        /// </summary>
        private void ToggleSendToButton(SyncConfiguration config)
        {
            rgFennoZo.Visible = config.GetEnabledProfiles().FirstOrDefault(p => p.Default) != null; // Display if Default profile exists
        }

        /// <summary>
        /// Re-reads the configuration on each write to the file, so profile edits show up without
        /// restarting Excel.
        /// </summary>
        private void fsWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            try
            {
                ToggleSendToButton(SyncConfiguration.GetCurrent(true, true));
            }
            catch (Exception ex)
            {
                log.Error(ex);
                PluginArchiverUI.Util.DisplayError(ex, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Disables the archive button while the event carries a non-null SyncFolder.
        /// </summary>
        private void ThisAddIn_FolderChanged(object sender, FolderChangedEventArgs e)
        {
            rbArchive.Enabled = e.SyncFolder == null;
        }

        private void rbArchive_Click(object sender, RibbonControlEventArgs e)
        {
            Globals.ThisAddIn.AddIn.ProcessObject(Globals.ThisAddIn.Application.ActiveWorkbook);
        }

        private void rbOptions_Click(object sender, RibbonControlEventArgs e)
        {
            Globals.ThisAddIn.AddIn.OpenArchiveOptions();
        }

        private void rbUserSettings_Click(object sender, RibbonControlEventArgs e)
        {
            Globals.ThisAddIn.AddIn.OpenUserSettings();
        }
    }
}
