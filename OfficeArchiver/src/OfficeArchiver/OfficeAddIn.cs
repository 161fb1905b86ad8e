/*
 * Connects an Office host to the sync archiver. The static InitConfiguration loads the
 * configuration file next to the add-in assembly and sets the UI language, and ThisAddIn_Startup
 * creates the SyncArchiver only when a current configuration exists. Derived classes supply
 * document access through GetPluginObject, GetSyncFolder, GetTitle, Save and Export. BeforeSave
 * and AfterSave route saves into SyncObject, which writes identity and version properties into the
 * document and hands it to the archiver. ProcessObject archives a document on demand under the
 * default enabled profile. Most handlers log failures and show them in a message box instead of
 * rethrowing.
 */
using Archive.Data;
using log4net;
using PluginArchiver;
using PluginArchiver.Configuration;
using PluginArchiver.Util;
using PluginArchiverUI;
using PluginArchiverUI.Localization;
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Tools.Utilities.Util;

namespace OfficeArchiver
{
    public abstract class OfficeAddIn<TDoc> : IOfficeAddIn<TDoc>
    {
        #region Fields

        private static readonly ILog log = LogManager.GetLogger(typeof(OfficeAddIn<TDoc>));

        /// <summary>
        /// Set by InitConfiguration and reused by OpenUserSettings to rebuild the .config path and
        /// reload resources. If InitConfiguration never ran, it is null, and OpenUserSettings then
        /// fails inside its try block and returns false.
        /// </summary>
        private static Assembly assembly = null;

        /// <summary>
        /// Static in a generic class, so each closed TDoc has its own flag. It is set before the
        /// try block, so a failed initialization is not retried on a later call.
        /// </summary>
        private static bool initialized = false;

        /// <summary>
        /// Created only in ThisAddIn_Startup when a current SyncConfiguration exists. While it is
        /// null, SyncObject, ProcessObject and Application_DocChange return immediately.
        /// </summary>
        private SyncArchiver archiver;

        #endregion Fields

        #region Methods

        /// <summary>
        /// SyncObject passes false here. ProcessObject passes false only when RE_ARCHIVE is
        /// requested.
        /// </summary>
        protected abstract IPluginObject GetPluginObject(TDoc doc, bool readOnly = true);

        /// <summary>
        /// Callers handle a null result: SyncObject then skips archiving but still raises
        /// FolderChanged with null.
        /// </summary>
        protected abstract SyncFolder GetSyncFolder(TDoc doc);

        /// <summary>
        /// Used as the title shown in the sync dialog when the document's own title property is
        /// blank.
        /// </summary>
        protected abstract string GetTitle(TDoc doc);

        /// <summary>
        /// The result decides whether BeforeSave goes on to SyncObject.
        /// </summary>
        public abstract bool Save(TDoc doc);

        public abstract void Export(TDoc doc, object path, string extension = null);

        #endregion Methods

        /// <summary>
        /// Only the first call per TDoc does anything. With no assembly given,
        /// Assembly.GetCallingAssembly resolves to the assembly whose code called this method.
        /// </summary>
        public static void InitConfiguration(Assembly assembly = null)
        { 
            if (initialized) { return; }
            log.Debug("InitConfiguration");
            initialized = true;
            try
            {
                // Stores the resolved assembly in the static field as well as the parameter, so
                // OpenUserSettings can rebuild the same configuration path later.
                OfficeAddIn<TDoc>.assembly = assembly = assembly ?? Assembly.GetCallingAssembly();
                var assemblyName = assembly.GetName();
                SysInfoUtil.SysInfoObjects = new object[] { assemblyName, assemblyName.Version };
                // CodeBase is a file URI, so it is turned into a local path and .config is
                // appended; for example, Archiver.dll becomes Archiver.dll.config in the same
                // directory.
                OfficeConfiguration<SyncConfiguration>.Initialize(new Uri(assembly.CodeBase).LocalPath + ".config", SysInfoUtil.EnvInfoArgs);
                ZipStoreCreator.copyDeleteReplace = true;
                var lang = PluginArchiver.Configuration.Configuration.Language;
                // Picks the neutral culture whose three-letter ISO name matches the configured
                // language, ignoring case; for example, DEU selects German. With no match, culture
                // is null and Resources.Initialize receives null.
                var culture = CultureInfo.GetCultures(CultureTypes.NeutralCultures).Where(ci => string.Equals(ci.ThreeLetterISOLanguageName, lang, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                Resources.Initialize(assembly, culture);
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
                PluginArchiverUI.Util.AsyncDisplayError(ex, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        #region Event

        public event EventHandler<FolderChangedEventArgs> FolderChanged;
        /// <summary>
        /// Listeners get the folder exactly as passed, which can be null.
        /// </summary>
        private void RaiseFolderChanged(SyncFolder syncFolder)
        {
            FolderChanged?.Invoke(this, new FolderChangedEventArgs() { SyncFolder = syncFolder });
        }

        #endregion Event

        #region Functions

        /// <summary>
        /// Only ever called with ArchivingOptions.None. The plugin object is opened writable, so that
        /// the id, path, version and first version are kept in the document with the title,
        /// subject and description.
        /// </summary>
        private void SyncObject(TDoc doc)
        {
            if (archiver == null) return;
            // Always None here, so the re-archive flag passed to the dialog is false.
            var archivingOptions = ArchivingOptions.None;
            // Without a folder or a profile, nothing is written or archived, but FolderChanged is
            // still raised at the end.
            SyncFolder folder = GetSyncFolder(doc);
            if (folder != null)
            {
                SyncProfile profile = folder.GetProfile();
                if (profile != null)
                {
                    // Disposed at the end of the block even when the dialog or the archiver
                    // throws.
                    using (var pluginObject = GetPluginObject(doc, false))
                    {
                        // An empty or missing id marks a document that was never synced.
                        // Convert.ToInt32 turns a missing version (null) into 0.
                        var firstVersionId = (string)pluginObject.GetPropertyValue(Properties.id);
                        var version = Convert.ToInt32(pluginObject.GetPropertyValue(Properties.version));
                        var docPath = pluginObject.Uri.GetRelativePath(folder.Path);
                        // If docPath is sub\Report.docx in folder 7, the key is 7|SUB\REPORT.DOCX,
                        // so paths that differ only in case give the same key.
                        var pathKey = folder.Id + "|" + docPath.ToUpper();
                        bool isNewVersion = true;
                        // When the stored path differs from the current key, the offered version
                        // goes up by one (stored 3 becomes 4), and isNewVersion stays true only if
                        // GetParentPath(1) of the two keys differs. When the path is unchanged,
                        // the version is kept and isNewVersion is true.
                        if (!pathKey.Equals(pluginObject.GetPropertyValue(Properties.path)))
                        {
                            isNewVersion = pathKey.GetParentPath(1) != ((string)pluginObject.GetPropertyValue(Properties.path)).GetParentPath(1);
                            ++version;
                        }
                        // True only when an id already exists and either the stored first version
                        // differs from it or the stored path differs from the key. A document
                        // without an id yields false.
                        var isFirstVersion = !string.IsNullOrWhiteSpace(firstVersionId) &&
                                                (!firstVersionId.Equals(pluginObject.GetPropertyValue(Properties.firstVersion)) ||
                                                !pathKey.Equals(pluginObject.GetPropertyValue(Properties.path)));
                        var title = (string)pluginObject.GetPropertyValue(Properties.title);
                        using (var dlg = new PluginArchiverUI.UI.SyncDialog(version, archivingOptions.HasFlag(ArchivingOptions.RE_ARCHIVE), isNewVersion, isFirstVersion,
                                            !string.IsNullOrWhiteSpace(profile.DescriptionPropertyId),
                            string.IsNullOrWhiteSpace(title) ? GetTitle(doc) : title,
                            (string)pluginObject.GetPropertyValue("-at-subject"),
                            (string)pluginObject.GetPropertyValue(Properties.description)))
                        {
                            // With AutoSync the dialog is never shown, yet its Version, Title,
                            // Subject and Description are still read and written below.
                            if (folder.AutoSync || dlg.ShowDialog() == DialogResult.Yes)
                            {
                                // First sync: one id derived from the key becomes both the id and
                                // the first version, and the key becomes the stored path.
                                if (string.IsNullOrWhiteSpace(firstVersionId))
                                {
                                    firstVersionId = pathKey.GetId();
                                    pluginObject.SetPropertyValue(Properties.id, firstVersionId);
                                    pluginObject.SetPropertyValue(Properties.path, pathKey);
                                    pluginObject.SetPropertyValue(Properties.firstVersion, firstVersionId);
                                }
                                else
                                {
                                    // If the path changed since the last sync, a fresh id from the
                                    // new key replaces the old one. The first-version property
                                    // moves to it only when the dialog's IsFirstVersion is set.
                                    if (!pathKey.Equals(pluginObject.GetPropertyValue(Properties.path)))
                                    {
                                        firstVersionId = pathKey.GetId();
                                        pluginObject.SetPropertyValue(Properties.id, firstVersionId);
                                        pluginObject.SetPropertyValue(Properties.path, pathKey);
                                    }
                                    if (dlg.IsFirstVersion)
                                    {
                                        pluginObject.SetPropertyValue(Properties.firstVersion, firstVersionId);
                                    }
                                }

                                // These writes follow the id and path updates and come before
                                // archiving. The archiver gets the parent of docPath and the id
                                // chosen above.
                                pluginObject.SetPropertyValue(Properties.version, dlg.Version);
                                pluginObject.SetPropertyValue(Properties.title, dlg.Title);
                                pluginObject.SetPropertyValue("-at-subject", dlg.Subject);
                                pluginObject.SetPropertyValue(Properties.description, dlg.Description);
                                archiver.ProcessObject(pluginObject, profile, docPath.GetParentPath(1), firstVersionId, archivingOptions);
                            }
                        }
                    }
                }
            }
            // Raised whether or not anything was archived, including when folder is null.
            RaiseFolderChanged(folder);
        }

        /// <summary>
        /// Syncs only when the subclass's Save(doc) returns true. Any exception from saving or
        /// syncing is logged and shown, not passed back to the host.
        /// </summary>
        protected void BeforeSave(TDoc doc)
        {
            try
            {
                if (Save(doc))
                {
                    SyncObject(doc);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
                PluginArchiverUI.Util.DisplayError(ex, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Unlike BeforeSave, this syncs without calling Save first.
        /// </summary>
        protected void AfterSave(TDoc doc)
        {
            try
            {
                SyncObject(doc);
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
                PluginArchiverUI.Util.DisplayError(ex, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// With no current configuration the add-in stays disabled: archiver remains null and the
        /// archive-related methods return early.
        /// </summary>
        public void ThisAddIn_Startup(object sender, EventArgs e)
        {
            try
            {
                if (PluginArchiver.Configuration.SyncConfiguration.GetCurrent() == null)
                {
                    log.Info("Plugin is disabled");
                    return;
                }
                log.Info("ThisAddIn_Startup");
                // The archiver reports export failures through
                // PluginArchiverUI.Util.DisplayExportError.
                archiver = new SyncArchiver(PluginArchiverUI.Util.DisplayExportError);
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
                PluginArchiverUI.Util.AsyncDisplayError(ex, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        public void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            log.Info("ThisAddIn_Shutdown");
            try
            {
                // The null-conditional call skips Stop when startup never created an archiver.
                archiver?.Stop();
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
                PluginArchiverUI.Util.DisplayError(ex, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        #endregion Functions

        #region IOfficeAddIn
        /// <summary>
        /// Archives obj under the first enabled profile marked Default. obj must be a TDoc; a
        /// failed cast throws inside the try block and is shown as an error.
        /// </summary>
        public void ProcessObject(object obj, string path = null, ArchivingOptions archivingOptions = ArchivingOptions.None)
        {
            if (archiver == null) return;
            try
            {
                // With no default enabled profile, nothing happens and no message is shown.
                var profile = SyncConfiguration.GetCurrent(true, true).GetEnabledProfiles().Where(p => p.Default).FirstOrDefault();
                log.DebugFormat("profile: {0}", profile);
                if (profile != null)
                {
                    // Opened read-only unless archivingOptions contains RE_ARCHIVE.
                    using (var pluginObject = GetPluginObject((TDoc)obj, !archivingOptions.HasFlag(ArchivingOptions.RE_ARCHIVE)))
                    {
                        // An unsaved document is saved first; if that save returns false, nothing
                        // is archived.
                        if (pluginObject.Saved || pluginObject.Save())
                        {
                            // EachTime always archives. Otherwise a document with no archived date
                            // is archived, and one with a date is archived again only under
                            // ReArchiveType.Option when the user answers Yes. Under any other type
                            // it is skipped.
                            var reArchive = profile.GetReArchiveType() == ReArchiveType.EachTime;
                            if (!reArchive)
                            {
                                var archiveDate = (DateTime?)pluginObject.GetPropertyValue(Properties.archived);
                                log.DebugFormat("archiveDate: {0}", archiveDate);
                                if (archiveDate != null)
                                {
                                    if (profile.GetReArchiveType() == ReArchiveType.Option)
                                    {
                                        using (var dlg = new PluginArchiverUI.UI.ReArchiveDialog(isApplyToAllCheckBoxVisible: false))
                                        {
                                            if (dlg.ShowDialog() == DialogResult.Yes)
                                            {
                                                reArchive = true;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    reArchive = true;
                                }
                            }
                            if (reArchive)
                            {
                                // No first-version id is passed for on-demand archiving, unlike in
                                // SyncObject.
                                string firstVersionId = null;
                                archiver.ProcessObject(pluginObject, profile, path, firstVersionId, archivingOptions);
                                // The confirmation appears only after archiver.ProcessObject
                                // returns without throwing.
                                PluginArchiverUI.Util.DisplayInfo(Resources.Get("OBJECT_ARCHIVED_FORMAT", pluginObject.Uri.GetFile("\t")), MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
                PluginArchiverUI.Util.DisplayError(ex, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Empty by default; overrides can route host save events into the protected BeforeSave and
        /// AfterSave.
        /// </summary>
        public virtual void Application_BeforeSave(TDoc Doc, bool SaveAsUI, ref bool Cancel)
        { }

        public virtual void Application_AfterSave(TDoc Doc, bool Success)
        { }

        /// <summary>
        /// Does nothing before startup or for a null document. It has no try block, so an exception
        /// from GetSyncFolder reaches the caller.
        /// </summary>
        public void Application_DocChange(TDoc doc)
        {
            if (archiver == null) return;
            if (doc != null)
            {
                RaiseFolderChanged(GetSyncFolder(doc));
            }
        }

        /// <summary>
        /// No ConfigEditor opens the configuration file with its associated program. A custom
        /// editor gets the quoted file path as its argument. The default editor is resolved against
        /// configPath and also receives the word argument.
        /// </summary>
        public void OpenArchiveOptions()
        {
            try
            {
                var configEditor = SyncConfiguration.GetCurrent(true, true).ConfigEditor;
                log.DebugFormat("configEditor: {0}", configEditor);
                if (string.IsNullOrWhiteSpace(configEditor))
                {
                    //open xml
                    System.Diagnostics.Process.Start(PluginArchiver.Configuration.Configuration.configurationPath);
                }
                else
                {
                    if (configEditor != PluginArchiver.Configuration.Configuration.defaultConfigEditor)
                    {
                        //open with editor
                        System.Diagnostics.Process.Start(configEditor, $"\"{PluginArchiver.Configuration.Configuration.configurationPath}\"");
                    }
                    else
                    {
                        //open default editor
                        System.Diagnostics.Process.Start(PluginArchiver.Configuration.Configuration.configPath.GetParentPath(configEditor), $"\"{PluginArchiver.Configuration.Configuration.configurationPath}\" word");
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
                PluginArchiverUI.Util.DisplayError(ex, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                // Fallback after any failure: try to open the configuration file directly; a
                // second failure is only logged.
                try
                {
                    //open xml
                    System.Diagnostics.Process.Start(PluginArchiver.Configuration.Configuration.configurationPath);
                }
                catch (Exception e)
                {
                    log.Error(e.ToString());
                }
            }
        }

        /// <summary>
        /// Returns true only when the user confirms with OK and the configuration and resources
        /// reload without error. Cancel or an exception yields false.
        /// </summary>
        public bool OpenUserSettings()
        {
            try
            {
                using (var dlg = new PluginArchiverUI.UI.UserSettingsDialog())
                {
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        // The language is read again after reinitialization, so the culture
                        // follows the reloaded configuration.
                        PluginArchiver.Configuration.Configuration.UserSettings = dlg.GetUserSettings();
                        OfficeConfiguration<SyncConfiguration>.Initialize(new Uri(assembly.CodeBase).LocalPath + ".config", SysInfoUtil.EnvInfoArgs);

                        var lang = PluginArchiver.Configuration.Configuration.Language;
                        var culture = CultureInfo.GetCultures(CultureTypes.NeutralCultures).Where(ci => string.Equals(ci.ThreeLetterISOLanguageName, lang, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                        Resources.Initialize(assembly, culture);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
                PluginArchiverUI.Util.DisplayError(ex, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            return false;
        }
        #endregion IOfficeAddIn
    }
}
