/*
 * Adds the archiving controls to Word's ribbon and keeps them in step with the add-in's state. On
 * load it sets localized labels and reads the sync configuration. Without a configuration it hides
 * the archive and options buttons and stops. Otherwise it listens for folder changes, which enable
 * or disable archiving. It also watches the configuration file, so each write re-reads it and
 * decides again whether the supplier group is shown. Button clicks pass the active document, or a
 * request for the option dialogs, to the shared add-in object.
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
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Tools.Utilities.Util;

namespace WordArchiver
{
    public partial class Ribbon1
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Ribbon1));
        private static readonly string applicationProductKey = "applicationProduct";
        private static readonly string applicationSupplierKey = "applicationSupplier";

        /// <summary>
        /// Kept as a field so the watcher stays referenced for as long as the ribbon lives and goes
        /// on raising Changed events.
        /// </summary>
        private FileSystemWatcher fsWatcher;

        private void Ribbon1_Load(object sender, RibbonUIEventArgs e)
        {
            var sw = Stopwatch.StartNew();
            OfficeArchiver.OfficeAddIn<Microsoft.Office.Interop.Word.Document>.InitConfiguration(null);

            try
            {
                // Labels are set before the configuration check, so they apply even when the
                // plugin turns out to be disabled.
                rgFennoZo.Label = rgFennoZo2.Label = PluginArchiver.Configuration.Configuration.AppSettings[applicationSupplierKey];
                rbArchive.Label = Resources.Get("SEND_TO_FORMAT", PluginArchiver.Configuration.Configuration.AppSettings[applicationProductKey]);
                rbOptions.Label = Resources.Get("ARCHIVING_OPTIONS");

                SyncConfiguration config = SyncConfiguration.GetCurrent(true, false);

                // A null configuration ends loading here. Only rbUserSettings stays visible and no
                // watcher is created. Because return leaves the method, the timing line below is
                // not logged.
                if (null == config)
                {
                    log.Info("Plugin is disabled");
                    rbArchive.Visible = rbOptions.Visible = false;
                    return;
                }

                Globals.ThisAddIn.AddIn.FolderChanged += ThisAddIn_FolderChanged;
                ToggleSendToButton(SyncConfiguration.GetCurrent(true, true));

                fsWatcher = new FileSystemWatcher(
                    PathUtil.GetParentPath(PluginArchiver.Configuration.Configuration.configurationPath, 1),
                    PathUtil.GetFile(PluginArchiver.Configuration.Configuration.configurationPath, "\t"));
                // Events stay off while the filter and handler are set up and are switched on only
                // at the end, so none arrive before the watcher is fully configured.
                fsWatcher.EnableRaisingEvents = false;
                fsWatcher.IncludeSubdirectories = false;
                fsWatcher.NotifyFilter = NotifyFilters.LastWrite;
                fsWatcher.Changed += fsWatcher_Changed;
                fsWatcher.EnableRaisingEvents = true;
            }
            catch (Exception ex)
            {
                log.Error(ex);
                Util.AsyncDisplayError(ex, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            sw.Stop();
            log.InfoFormat("Finished Ribbon1_Load (sw.Elapsed.Milliseconds: {0})", sw.Elapsed.Milliseconds);
        }

        /// <summary>
        /// This shows or hides the whole group, not one button. The group is shown only when an
        /// enabled profile is marked Default. With no enabled profiles, FirstOrDefault yields null
        /// and the group is hidden.
        /// </summary>
        private void ToggleSendToButton(SyncConfiguration config)
        {
            this.rgFennoZo.Visible = config.GetEnabledProfiles().FirstOrDefault(p => p.Default) != null;
        }

        /// <summary>
        /// Runs on a thread-pool thread for each write to the configuration file and re-reads it to
        /// update the group's visibility.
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
                Util.DisplayError(ex, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void ThisAddIn_FolderChanged(object sender, FolderChangedEventArgs e)
        {
            // A change that reports a sync folder disables archiving, and a null SyncFolder
            // enables it again.
            rbArchive.Enabled = e.SyncFolder == null;
        }

        private void rbArchive_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                Globals.ThisAddIn.AddIn.ProcessObject(Globals.ThisAddIn.Application.ActiveDocument);
            }
            catch (COMException ex)
            {
                Util.DisplayError(ex, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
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
