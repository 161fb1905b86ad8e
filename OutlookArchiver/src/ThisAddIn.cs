/*
 * Outlook add-in that archives mail, its attachments, Outlook folders and disk directories of .msg
 * files into zip stores, which are exported on the calling thread or queued on an
 * ExportController. Work arrives from the ribbon and command-bar buttons, from new mail through
 * the first Inbox hot folder, from a one-second timer that collects hot folders, and from sent
 * mail. For sent mail, Application_ItemSend parks a cloned profile in SentProfiles under a sent
 * id, SentItems_ItemAdd archives the copy once it reaches Sent Items, and the timer then stamps
 * that copy again a few times. A hash-keyed error log records each item's progress, and items left
 * in it are not archived again. InitConfiguration must run before any configuration lookup, so
 * both startup and CreateRibbonExtensibilityObject call it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text;
using System.Text.RegularExpressions;
using System.Timers;
using System.Windows.Forms;
using log4net;
using log4net.Appender;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using OutlookArchiver.Configuration;
using ArchivingOptions = OutlookArchiver.Configuration.ArchivingOptions;
using OutlookArchiver.UI;
using OutlookArchiver.Util;
using PluginArchiver;
using PluginArchiver.Configuration;
using PluginArchiverUI.Localization;
using PluginArchiverUI.UI;
using static OutlookArchiver.Configuration.OutlookConfiguration;
using static Archive.Data.Properties;
using static Archive.Data.Util;
using Tools.Utilities;
using Tools.Utilities.Async;
using Tools.Utilities.FileHandling;
using Tools.Utilities.ObjectDictionary;
using Tools.Utilities.Util;
using Extraction.Data;
using Extraction.Zip;
using static PluginArchiverUI.Util;

namespace OutlookArchiver
{
    [StartupObject(0), PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public sealed partial class ThisAddIn : Microsoft.Office.Tools.Outlook.OutlookAddInBase
    {
        static readonly ILog log = LogManager.GetLogger(typeof(ThisAddIn));
        /// <summary>
        /// Set by InitConfiguration. UserSettingsButton_Click uses it again to find the .config
        /// file next to the assembly and to reload the localized resources.
        /// </summary>
        private static Assembly assembly = null;
        private static string mapiProfile = null;
        /// <summary>
        /// Static, so it guards InitConfiguration for the whole process and not for one add-in
        /// instance.
        /// </summary>
        private static bool initialized = false;
        /// <summary>
        /// Fixed reference time that GetTotalSeconds measures from.
        /// </summary>
        private static DateTime offset = new DateTime(1999, 9, 9, 9, 9, 9, DateTimeKind.Utc);

        /// <summary>
        /// Called from both ThisAddIn_Startup and CreateRibbonExtensibilityObject with the current
        /// MAPI profile, and only the first of these calls does any work. It stores system info,
        /// loads the configuration file named after the assembly's local path plus ".config", sets
        /// the zip-store switch and initializes localized resources for the configured language.
        /// Any error is logged and shown without blocking, and it is never thrown to the caller.
        /// </summary>
        private static void InitConfiguration(string mapiProfile = null)
        {
            // The flag is set before the try, so a failed initialization is not retried on later
            // calls.
            if(initialized)
                return;
            log.Debug($"{nameof(InitConfiguration)}");
            initialized = true;
            try
            {
                assembly = Assembly.GetExecutingAssembly();
                var assemblyName = assembly.GetName();
                // The assembly name and its version are handed to SysInfoUtil before the
                // configuration is initialized with SysInfoUtil's environment arguments.
                SysInfoUtil.SysInfoObjects = new object[] { assemblyName, assemblyName.Version };
                // Also stores the MAPI profile name in the static field, which
                // UserSettingsButton_Click reuses when it re-initializes.
                OfficeConfiguration<OutlookConfiguration>.Initialize($"{new Uri(assembly.CodeBase).LocalPath}.config", SysInfoUtil.EnvInfoArgs.Concat(new string[] { ThisAddIn.mapiProfile = mapiProfile }).ToArray());
                // Set once here, before this add-in creates any zip store.
                ZipStoreCreator.copyDeleteReplace = true;
                var lang = PluginArchiver.Configuration.Configuration.Language;
                // The configured language is compared with the three-letter ISO names of neutral
                // cultures, ignoring case. A value such as "deu" selects German, and no match
                // leaves cultureInfo null.
                var cultureInfo = CultureInfo.GetCultures(CultureTypes.NeutralCultures)
                                    .Where(ci => string.Equals(ci.ThreeLetterISOLanguageName, lang, StringComparison.OrdinalIgnoreCase))
                                    .FirstOrDefault();
                // The first argument is null on this first call, while UserSettingsButton_Click
                // passes the assembly when it reloads.
                PluginArchiverUI.Localization.Resources.Initialize(null, cultureInfo);
            }
            catch(Exception ex)
            {
                log.Error(ex);
                ex.AsyncDisplayError(MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// The product key supplies the name formatted into context-menu captions, and the supplier
        /// key supplies the name of the command bar created at startup.
        /// </summary>
        private static string applicationProductKey = "applicationProduct", applicationSupplierKey = "applicationSupplier";
        /// <summary>
        /// Reads the current Outlook profile name once and caches it. It fetches the Application
        /// host item itself instead of using the Application field, and it reads CurrentProfileName
        /// by late binding on the MAPI namespace.
        /// </summary>
        private string CurrentProfile
        {
            get
            {
                if(currentProfile != null)
                    return currentProfile;
                try
                {
                    var application = GetHostItem<Microsoft.Office.Interop.Outlook.Application>(typeof(Microsoft.Office.Interop.Outlook.Application), "Application");
                    var mapi = application.GetNamespace("MAPI");
                    // If InvokeMember returned null, ToString would throw, and the catch below
                    // would then cache "" as well.
                    var profileName = mapi.GetType().InvokeMember("CurrentProfileName", BindingFlags.GetProperty, null, mapi, null).ToString();
                    log.DebugFormat("profile: {0}", profileName);
                    // The default Outlook profile maps to "", so configuration lookups treat it
                    // the same as no profile. Any failure also caches "" and is not retried.
                    return currentProfile = profileName.Equals(application.DefaultProfileName, StringComparison.OrdinalIgnoreCase) ? "" : profileName;
                }
                catch(Exception ex)
                {
                    log.Error(ex);
                }
                return currentProfile = "";
            }
        }
        /// <summary>
        /// Null until the first read. After that it holds "" or the name of a profile that is not
        /// the default.
        /// </summary>
        private string currentProfile;

        /// <summary>
        /// Opens the hash log file "outlook-error-log.bin" under the configuration root on first
        /// use. ThisAddIn_Quit disposes only the field, so a log that this getter never created is
        /// never opened just to be closed.
        /// </summary>
        private IHashLog ErrorLog
        {
            get
            {
                if(errorLog != null)
                    return errorLog;
                var errorLogPath = PathUtil.GetChildPath(PluginArchiver.Configuration.Configuration.rootPath, new string[] { "outlook-error-log.bin" });
                log.DebugFormat("errorLogPath: {0}", errorLogPath);
                try
                {
                    // The log is created once and cached. ClearErrorLogButton_Click sets the field
                    // back to null so a fresh file is created on next use.
                    return errorLog = HashLog.Create(errorLogPath);
                }
                catch(IOException ex)
                {
                    log.Error(ex);
                    OutlookUtil.DisplayReportError(ex);
                    // When the log file cannot be opened, it is deleted and recreated. All
                    // previously recorded keys are lost, so their objects become eligible for
                    // archiving again.
                    File.Delete(errorLogPath);
                    return errorLog = HashLog.Create(errorLogPath);
                }
            }
        }
        private IHashLog errorLog;

        /// <summary>
        /// Written only when the send-time profile dialog is confirmed, and read back by
        /// Application_ItemSend for later mails whose body names no profile.
        /// </summary>
        private static string profileId;
        private static int? archivingOptions;
        /// <summary>
        /// Builds the key that links a mail at send time to its copy in Sent Items. IdUtil.GetId is
        /// applied to either the ConversationIndex or the Subject, chosen by ArchiveOnSendIdType,
        /// and a null field counts as "". Application_ItemSend and SentItems_ItemAdd both call
        /// this, so the key matches only when the chosen field is the same on the outgoing mail and
        /// on the sent copy.
        /// </summary>
        private static string GetSentId(Microsoft.Office.Interop.Outlook.MailItem item)
        {
            var archiveOnSendIdType = (ArchiveIdType)OutlookConfiguration.GetCurrent(true, true).ArchiveOnSendIdType;
            log.DebugFormat("archiveOnSendIdType: {0}", archiveOnSendIdType);
            string idSource = (archiveOnSendIdType == ArchiveIdType.ConversationIndex) ? item.ConversationIndex : item.Subject;
            log.DebugFormat("str: {0}", idSource);
            return Tools.Utilities.Util.IdUtil.GetId(idSource ?? "");
        }
        /// <summary>
        /// Runs before Outlook sends an item. For a mail, it resolves the profile and options, may
        /// ask the user, may tag the body with tracking text, and parks a cloned profile in
        /// SentProfiles under the sent id. Nothing is archived here. Non-mail items and a None send
        /// type pass through unchanged. cancel is never written, so every outcome, including a
        /// reported exception, lets the send go on.
        /// </summary>
        private void Application_ItemSend(object item, ref bool cancel)
        {
            try
            {
                if(item is Microsoft.Office.Interop.Outlook.MailItem)
                {
                    var outlookConfiguration = OutlookConfiguration.GetCurrent(true, true);
                    var archiveOnSendType = (ArchiveType)outlookConfiguration.ArchiveOnSendType;
                    log.DebugFormat("archiveOnSendType: {0}", archiveOnSendType);
                    if(archiveOnSendType != ArchiveType.None)
                    {
                        string description = null;
                        // GetTopId parses tracking text from the plain-text body using the
                        // TrackingType format. It returns the top id and puts the embedded profile
                        // id and options into out variables. These out variables hide the static
                        // fields of the same name, which is why the static ones are written as
                        // ThisAddIn.profileId and ThisAddIn.archivingOptions.
                        var topId = OutlookUtil.GetTopId(outlookConfiguration.TrackingType, ((Microsoft.Office.Interop.Outlook.MailItem)item).Body, out var profileId, out var archivingOptions);
                        if(string.IsNullOrWhiteSpace(profileId))
                        {
                            // With no profile in the body, the profile last chosen in the send
                            // dialog is reused before the configured default. The static fields
                            // keep that choice for the whole session.
                            if(string.IsNullOrWhiteSpace(ThisAddIn.profileId))
                                profileId = outlookConfiguration.ArchiveOnSendDefaultProfileId;
                            else
                            {
                                profileId = ThisAddIn.profileId;
                                archivingOptions = ThisAddIn.archivingOptions;
                            }
                        }
                        log.DebugFormat("topId: {0}, profileId: {1}, archivingOptions: {2}", topId, profileId, archivingOptions);
                        // A null profile that the dialog does not replace ends in the
                        // InvalidOperationException below. The catch then reports it, and the send
                        // still goes on.
                        var profile = outlookConfiguration.GetEnabledProfile(profileId);
                        // Archive goes straight through. Ask or Profile prompt only for mail
                        // without a tracking id. Any other non-None type archives only mail that
                        // already has one.
                        if(archiveOnSendType != ArchiveType.Archive)
                            if(archiveOnSendType.HasFlag(ArchiveType.Ask) || archiveOnSendType.HasFlag(ArchiveType.Profile))
                            {
                                if(string.IsNullOrWhiteSpace(topId))
                                {
                                    // Example: with the default send type 12 (Ask and Profile both
                                    // set) and a mail without a tracking id, Profile takes
                                    // precedence and the dialog is shown. A mail that already
                                    // carries a tracking id gets no prompt and is archived with
                                    // its embedded profile.
                                    if(archiveOnSendType.HasFlag(ArchiveType.Profile))
                                    {
                                        // Cancelling the dialog leaves the send alone and just
                                        // skips archiving.
                                        using(var profileDialog = new ProfileDialog(outlookConfiguration.Profiles, typeof(ArchivingOptions), profile, archivingOptions, null, false))
                                            if(profileDialog.ShowDialog() == DialogResult.Yes)
                                            {
                                                profile = (OutlookProfile)profileDialog.SelectedProfile;
                                                ThisAddIn.profileId = profile.Id;
                                                archivingOptions = ThisAddIn.archivingOptions = profileDialog.ArchivingOptions;
                                                // The description is later added to the cloned
                                                // profile as the "-at-description" property.
                                                description = profileDialog.Description;
                                            }
                                            else
                                                return;
                                    }
                                    else if(MessageBox.Show(Resources.Get("ARCHIVE_SENT_OBJECT_QUESTION"), Resources.Get("ARCHIVER_CAPTION"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                                        return;
                                }
                            }
                            else if(string.IsNullOrWhiteSpace(topId))
                                return;
                        log.DebugFormat("profile: {0}, archivingOptions: {1}, description: {2}", profile, archivingOptions, description);
                        if(profile != null)
                        {
                            // A new id is created for every mail that gets this far. It later
                            // becomes the archive id in ExportOutlookObject, and it also becomes
                            // the top id when the mail had none.
                            var id = Tools.Utilities.Util.IdUtil.GetId(null);
                            log.DebugFormat("id: {0}", id);
                            var mailItem = (Microsoft.Office.Interop.Outlook.MailItem)item;
                            // The item is tagged only when it carries no tracking id yet and a
                            // TrackingType format is configured. The new id becomes topId here, so
                            // the top property below is also set for freshly tagged mail.
                            if(string.IsNullOrWhiteSpace(topId) && !string.IsNullOrWhiteSpace(outlookConfiguration.TrackingType))
                            {
                                // TrackingType is a composite format: {0} is the new id, {1} the
                                // profile id and {2} the archiving options. GetTopId reads the
                                // same text back from later bodies.
                                var topText = String.Format(outlookConfiguration.TrackingType, topId = id, profile.Id, archivingOptions);
                                log.DebugFormat("topIdText: {0}", topText);
                                switch(mailItem.BodyFormat)
                                {
                                    // Every "</body>" is replaced, with a case-sensitive match. If
                                    // the HTML has no such tag, nothing is appended, yet the item
                                    // is still saved and tracked under the new id.
                                    case Microsoft.Office.Interop.Outlook.OlBodyFormat.olFormatHTML: mailItem.HTMLBody = mailItem.HTMLBody.Replace("</body>", $"<span>{topText}</span></body>"); break;
                                    case Microsoft.Office.Interop.Outlook.OlBodyFormat.olFormatRichText:
                                        string text = Encoding.UTF8.GetString(mailItem.RTFBody);
                                        // Inserts the tracking text as its own braced group three
                                        // characters before the end of the RTF, so it stays inside
                                        // the document's outermost group. A body shorter than
                                        // three characters makes Insert throw. The bytes are
                                        // round-tripped as UTF-8 without any other change.
                                        mailItem.RTFBody = Encoding.UTF8.GetBytes(text.Insert(text.Length - 3, "{" + topText + "}"));
                                        break;
                                    // Plain text and any other format get the tracking text on its
                                    // own line after a blank line.
                                    default: mailItem.Body = $"{mailItem.Body}\r\n\r\n{topText}"; break;
                                }
                                // Saves before the send goes on, so the sent copy and the body
                                // that GetSentId hashes include the tracking text.
                                mailItem.Save();
                            }
                            var sentId = GetSentId(mailItem);
                            log.DebugFormat("sentId: {0}", sentId);
                            // Cloned so the per-item id, description and top properties never
                            // reach the shared configuration profile.
                            profile = profile.Clone();
                            // Options from the body, from the session's last dialog choice or from
                            // the dialog override the profile's configured options. Null keeps the
                            // profile's own.
                            if(archivingOptions.HasValue)
                                profile.ArchivingOptions = archivingOptions.Value;
                            // A profile may have no property list, so one is created before the
                            // per-mail entries are added.
                            profile.Properties = profile.Properties ?? new List<global::Configuration.Property>();
                            // These entries ride on the cloned profile. ExportOutlookObject
                            // consumes the id, ProcessOutlookObject renames the description
                            // placeholder, and top is written onto the store like any other
                            // property.
                            profile.Properties.Add(new global::Configuration.Property(Archive.Data.Properties.id, id));
                            if(description != null)
                                profile.Properties.Add(new global::Configuration.Property("-at-description", description));
                            if(!string.IsNullOrWhiteSpace(topId))
                                profile.Properties.Add(new global::Configuration.Property(Archive.Data.Properties.top, topId));
                            // The profile waits here keyed by the sent id until the item reaches
                            // Sent Items. A second send with the same id does not replace the
                            // first entry, because TryAdd keeps the existing one.
                            SentProfiles.TryAdd(sentId, profile);
                        }
                        else
                            throw new InvalidOperationException(PluginArchiverUI.Localization.Resources.Get("DISABLED_PROFILE_MESSAGE"));
                    }
                }
            }
            catch(Exception ex)
            {
                log.Error(ex);
                OutlookUtil.DisplayReportError(ex);
            }
        }

        /// <summary>
        /// Runs when an item lands in the default Sent Items folder. A mail whose sent id matches
        /// an entry parked by Application_ItemSend is archived once through ProcessObject with that
        /// profile, keyed by the hash of its EntryID. The same profile object is then parked again
        /// under the EntryID for the timer's countdown.
        /// </summary>
        private void SentItems_ItemAdd(object item)
        {
            try
            {
                if(item is Microsoft.Office.Interop.Outlook.MailItem)
                {
                    var sentId = GetSentId((Microsoft.Office.Interop.Outlook.MailItem)item);
                    log.DebugFormat("sentId: {0}", sentId);
                    // Only mail whose sent id was registered in Application_ItemSend is archived.
                    // Removing the entry means a duplicate ItemAdd for the same id does nothing.
                    if(SentProfiles.TryRemove(sentId, out var profile))
                    {
                        log.DebugFormat("profile: {0}", profile);
                        // A null result archives nothing, and the entry removed above is not put
                        // back.
                        var outlookObject = OutlookObject.Create(item);
                        if(outlookObject != null)
                            try
                            {
                                var key = HashUtil.GetHashCode(outlookObject.EntryID);
                                log.DebugFormat("key: {0}, outlookObject.EntryID: {1}", key, outlookObject.EntryID);
                                // ProcessObject writes this key's error-log stages and then stamps
                                // the item through SetArchived.
                                var processedCount = ProcessObject(outlookObject, null, key, profile);
                                log.DebugFormat("processedCount: {0}", processedCount);
                                profile.EntryID = outlookObject.EntryID;
                                // A state of -1 hands the entry to timer_Elapsed, which resets it
                                // to 4 and then counts it down. It is now keyed by EntryID, so
                                // later ticks can look up the stored item again.
                                profile.State = -1;
                                SentProfiles.TryAdd(profile.EntryID, profile);
                            }
                            finally
                            {
                                outlookObject.Dispose();
                            }
                    }
                }
            }
            catch(Exception ex)
            {
                log.Error(ex);
                OutlookUtil.DisplayReportError(ex);
            }
        }

        /// <summary>
        /// Sent mail waiting for its copy in Sent Items (by sent id), then for the timer's re-stamps
        /// (by EntryID). What Quit kept in sentProfileFile is read back on first use.
        /// </summary>
        private ConcurrentDictionary<string, OutlookProfile> SentProfiles
        {
            get
            {
                if(sentProfiles != null)
                    return sentProfiles;
                try
                {
                    // The first access caches whatever it finds. If it happens before
                    // sentProfileFile is assigned, the exception is logged and an empty dictionary
                    // is kept. ThisAddIn_Startup assigns the file first and then reads Count,
                    // which loads the saved entries.
                    if(sentProfileFile.Exists)
                        return sentProfiles = new ConcurrentDictionary<string, OutlookProfile>(sentProfileFile.Deserialize<Dictionary<string, OutlookProfile>>());
                }
                catch(Exception ex)
                {
                    log.Error(ex);
                }
                return sentProfiles = new ConcurrentDictionary<string, OutlookProfile>();
            }
        }
        private ConcurrentDictionary<string, OutlookProfile> sentProfiles;
        /// <summary>
        /// "outlook-sent-profiles.xml" under the configuration root. SentProfiles reads it and
        /// ThisAddIn_Quit writes it.
        /// </summary>
        private FileInfo sentProfileFile;
        // Kept for as long as the add-in runs, so that its ItemAdd event keeps coming.
        private Microsoft.Office.Interop.Outlook.Items sentItems;

        /// <summary>
        /// Steps run in this order: configuration, the sent-profile file and dictionary, the
        /// Outlook event handlers, the command bar and its buttons, the optional export controller,
        /// and last the one-second timer. A failure is reported and skips every later step, so an
        /// early failure leaves the later handlers and the timer off.
        /// </summary>
        private void ThisAddIn_Startup(object sender, System.EventArgs e)
        {
            log.Info($"{nameof(ThisAddIn_Startup)}");
            try
            {
                // Reading CurrentProfile here makes the MAPI profile known before the
                // configuration is loaded for it.
                InitConfiguration(CurrentProfile);
                sentProfileFile = new FileInfo(PathUtil.GetChildPath(PluginArchiver.Configuration.Configuration.rootPath, new string[] { "outlook-sent-profiles.xml" }));
                // Reading Count forces the saved dictionary to load now, not on the first send.
                log.DebugFormat("SentProfiles.Count: {0}", SentProfiles.Count);
                Application.ItemSend += Application_ItemSend;
                Application.NewMailEx += Application_NewMailEx;
                // Quit is hooked alongside Shutdown. Whichever arrives first saves the state.
                Application.Quit += ThisAddIn_Quit;
                sentItems = Application.Session.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderSentMail).Items;
                sentItems.ItemAdd += SentItems_ItemAdd;
                // Without a ribbon, the context menus get the archive buttons when they open.
                if(!isRibbon)
                {
                    Application.ItemContextMenuDisplay += Application_ItemContextMenuDisplay;
                    Application.FolderContextMenuDisplay += Application_FolderContextMenuDisplay;
                }
                // Buttons with the same Tag share their Click, so these handlers also serve the
                // context menus' buttons.
                var commandBar = ActiveExplorer.CommandBars.Add(PluginArchiver.Configuration.Configuration.AppSettings[applicationSupplierKey], Microsoft.Office.Core.MsoBarPosition.msoBarTop, false, true);
                // Local helper that adds a caption-only button to the new bar. The button is added
                // as temporary (the last argument of Controls.Add) and gets its Tag, a localized
                // caption and a Click handler.
                Microsoft.Office.Core.CommandBarButton AddButton(string tag, string resourceKey, Microsoft.Office.Core.CommandBarButtonClickEventHandler click)
                {
                    var commandBarButton = (Microsoft.Office.Core.CommandBarButton)commandBar.Controls.Add(Microsoft.Office.Core.MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);
                    commandBarButton.Tag = tag;
                    commandBarButton.Caption = Resources.Get(resourceKey);
                    commandBarButton.Style = Microsoft.Office.Core.MsoButtonStyle.msoButtonCaption;
                    commandBarButton.Click += click;
                    return commandBarButton;
                }
                // Each of the six archive buttons gets an icon and caption. The lambda captures
                // the button, so its ContextType chooses between item and folder archiving and its
                // ArchivingOptions value is passed on.
                foreach(var button in archiveButtons)
                {
                    var commandBarButton = AddButton(button.Tag, button.ResourceKey, (Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault) =>
                    {
                        if(button.ContextType == ContextType.ITEM)
                            ArchiveButton_Click(Ctrl, ref CancelDefault, button.ArchivingOptions);
                        else
                            ArchiveFolderButton_Click(Ctrl, ref CancelDefault, button.ArchivingOptions);
                    });
                    commandBarButton.Style = Microsoft.Office.Core.MsoButtonStyle.msoButtonIconAndCaption;
                    commandBarButton.Picture = Resources.GetPicture(button.Picture);
                }
                // Only this button is kept in a field, because UpdateUI switches its visibility
                // from ArchiverOptionsEditorEnabled.
                archiverOptionsEditorButton = AddButton("OA_OPTIONS_BUTTON_2015", "ARCHIVING_OPTIONS", OptionsButton_Click);
                AddButton("OA_USER_SETTINGS_BUTTON_2015", "USER_SETTINGS_TITLE", UserSettingsButton_Click);
                AddButton("OA_CLEAR_ERROR_LOG_BUTTON_2015", "CLEAR_ERROR_LOG", ClearErrorLogButton_Click);
                AddButton("OA_REPORT_ISSUE_BUTTON_2015", "REPORT_ISSUE", ReportIssueButton_Click);
                AddButton("OA_SHOW_LOG_FILE_BUTTON_2015", "SHOW_LOG_FILE", ExploreToLogPathButton_Click);
                AddButton("OA_SHOW_ROOT_FOLDER_BUTTON_2015", "SHOW_ROOT_FOLDER", ExploreToRootPathButton_Click);
                // Must run after the options button exists, because UpdateUI reads that field.
                UpdateUI();
                // As in SyncArchiver: with "ms" at 0 or less, stores are exported on the calling
                // thread.
                var ms = Int32.Parse(PluginArchiver.Configuration.Configuration.AppSettings["ms"]);
                log.DebugFormat("AppSettings: ms = {0}", ms);
                if(ms > 0)
                    exportController = new ExportController(ms, PluginArchiverUI.Util.DisplayExportError, System.Threading.CancellationToken.None);
                // Ticks every second, and timer_Elapsed decides whether hot folders are due using
                // AutoCollectIntervalSeconds. Elapsed is raised on a thread-pool thread, not on
                // Outlook's UI thread.
                timer = new System.Timers.Timer(1000);
                timer.Elapsed += timer_Elapsed;
                timer.Start();
            }
            catch(Exception ex)
            {
                log.Error(ex);
                OutlookUtil.DisplayReportError(ex);
            }
        }

        /// <summary>
        /// timer_Elapsed reads this on the timer thread to decide whether to restart, hence
        /// volatile.
        /// </summary>
        private volatile bool quit;
        /// <summary>
        /// Stops the timer and the export controller, writes the sent-profile entries to
        /// sentProfileFile and disposes the error log if it was ever opened. Failures are reported
        /// and the later steps are skipped.
        /// </summary>
        private void ThisAddIn_Quit()
        {
            // Both Quit and Shutdown can arrive, and the flag makes the second call a no-op.
            if(quit)
                return;
            log.Info($"{nameof(ThisAddIn_Quit)}");
            quit = true;
            try
            {
                timer?.Stop();
                exportController?.Stop(false);
                if(sentProfiles != null)
                    sentProfileFile.Serialize(sentProfiles.Reverse().Take(999).Reverse().ToDictionary(k => k.Key, k => k.Value));
                errorLog?.Dispose();
            }
            catch(Exception ex)
            {
                log.Error(ex);
                OutlookUtil.DisplayReportError(ex);
            }
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            log.Info($"{nameof(ThisAddIn_Shutdown)}");
            ThisAddIn_Quit();
        }
        /// <summary>
        /// ThisAddIn_Startup reads this to decide whether to hook the context-menu events.
        /// </summary>
        private bool isRibbon;
        #region Ribbon Extensibility
        /// <summary>
        /// Initializes the configuration itself, because Office may ask for the ribbon before
        /// Startup runs. The initialized flag then makes the call from startup a no-op.
        /// </summary>
        protected override Microsoft.Office.Core.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            InitConfiguration(CurrentProfile);
            // Returning no ribbon leaves the add-in without UI when no configuration applies.
            if(GetCurrent(true, false) == null)
            {
                log.Info("Plugin is disabled");
                return null;
            }
            isRibbon = true;
            // The ribbon's menu clicks call these two methods with the selection or folder, the
            // chosen options and the profile id.
            return new Ribbon1(ArchiveSelectedObjects, ArchiveSelectedFolder);
        }
        #endregion
        #region Helpers
        /// <summary>
        /// Tells whether a button acts on the selected items or on a folder.
        /// </summary>
        enum ContextType { ITEM, FOLDER };
        partial class Button
        {
            public string Tag { get; }
            public string ResourceKey { get; }
            public ContextType ContextType { get; }
            /// <summary>
            /// Caption key used on context menus, formatted with the product name. ResourceKey is
            /// the caption key used on the command bar.
            /// </summary>
            public string ContextResourceKey { get; }
            /// <summary>
            /// Image name passed to Resources.GetPicture for the command-bar button.
            /// </summary>
            public string Picture { get; }
            public ArchivingOptions ArchivingOptions { get; }
            public Button(string tag, string resourceKey, ContextType contextType, string contextResourceKey, string picture, ArchivingOptions archivingOptions)
            {
                Tag = tag;
                ResourceKey = resourceKey;
                ContextType = contextType;
                ContextResourceKey = contextResourceKey;
                Picture = picture;
                ArchivingOptions = archivingOptions;
            }
        }
        /// <summary>
        /// Three item buttons and three folder buttons, one per ArchivingOptions value. The array
        /// order sets the button order on the command bar and in each context menu.
        /// </summary>
        static Button[] archiveButtons = {
                new Button("OA_ITEMS_BODY_AND_ATTACHMENTS_BUTTON_2015", "SELECTED_OBJECT_S", ContextType.ITEM, "SEND_OBJECT_S_TO_FORMAT", "Message.png", ArchivingOptions.BODY_AND_ATTACHMENTS),
                new Button("OA_ITEM_ATTACHMENTS_BUTTON_2015", "ATTACHMENTS_OF_SELECTED_OBJECT_S", ContextType.ITEM, "SEND_ATTACHMENTS_OF_OBJECT_S_TO_FORMAT", "Attachment.png", ArchivingOptions.ATTACHMENTS),
                new Button("OA_ITEM_BODIES_BUTTON_2015", "SELECTED_OBJECT_S_WITHOUT_ATTACHMENTS", ContextType.ITEM, "SEND_OBJECT_S_WITHOUT_ATTACHMENTS_TO_FORMAT", "Body.png", ArchivingOptions.BODY),
                new Button("OA_FOLDER_BODY_AND_ATTACHMENTS_BUTTON_2015", "OBJECT_S_IN_SELECTED_FOLDER", ContextType.FOLDER, "SEND_OBJECT_S_TO_FORMAT", "Folder.png", ArchivingOptions.BODY_AND_ATTACHMENTS),
                new Button("OA_FOLDER_ATTACHMENTS_BUTTON_2015", "ATTACHMENTS_OF_OBJECT_S_IN_SELECTED_FOLDER", ContextType.FOLDER, "SEND_ATTACHMENTS_OF_OBJECT_S_TO_FORMAT", "Attachment.png", ArchivingOptions.ATTACHMENTS),
                new Button("OA_FOLDER_BODIES_BUTTON_2015", "OBJECT_S_WITHOUT_ATTACHMENTS_IN_SELECTED_FOLDER", ContextType.FOLDER, "SEND_OBJECT_S_WITHOUT_ATTACHMENTS_TO_FORMAT", "Body.png", ArchivingOptions.BODY)
        };

        /// <summary>
        /// Fetched anew on every read, so the button handlers act on whichever explorer window is
        /// active when they are clicked.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.Explorer ActiveExplorer
        {
            get
            {
                return Application.ActiveExplorer();
            }
        }
        private Microsoft.Office.Core.CommandBarButton archiverOptionsEditorButton;
        /// <summary>
        /// Called at startup and again after the user settings are saved.
        /// </summary>
        private void UpdateUI()
        {
            var archiverOptionsEditorEnabled = PluginArchiver.Configuration.Configuration.ArchiverOptionsEditorEnabled;
            archiverOptionsEditorButton.Visible = archiverOptionsEditorEnabled;
        }
        /// <summary>
        /// Runs each time a context menu opens and adds the archiveButtons entries of the given
        /// context as temporary caption-only controls. They have no Click handler of their own.
        /// </summary>
        private void ContextMenuDisplay(Microsoft.Office.Core.CommandBar CommandBar, ContextType contextType)
        {
            var beginGroup = true;
            foreach(var button in archiveButtons.Where(t => t.ContextType == contextType))
            {
                var commandBarButton = (Microsoft.Office.Core.CommandBarButton)CommandBar.Controls.Add(Microsoft.Office.Core.MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);
                commandBarButton.Tag = button.Tag;
                commandBarButton.Caption = Resources.Get(button.ContextResourceKey, PluginArchiver.Configuration.Configuration.AppSettings[applicationProductKey]);
                // Only the first added button starts a menu group.
                commandBarButton.BeginGroup = beginGroup;
                commandBarButton.Style = Microsoft.Office.Core.MsoButtonStyle.msoButtonCaption;
                beginGroup = false;
            }
        }
        private void Application_ItemContextMenuDisplay(Microsoft.Office.Core.CommandBar CommandBar, Microsoft.Office.Interop.Outlook.Selection Selection)
        {
            ContextMenuDisplay(CommandBar, ContextType.ITEM);
        }
        private void Application_FolderContextMenuDisplay(Microsoft.Office.Core.CommandBar CommandBar, Microsoft.Office.Interop.Outlook.MAPIFolder Folder)
        {
            ContextMenuDisplay(CommandBar, ContextType.FOLDER);
        }
        /// <summary>
        /// Returns the subject with a current archive stamp. With the default format, "Report"
        /// becomes "Report (Archived On &lt;today&gt;)". Running it again on that result swaps the
        /// date instead of adding a second stamp.
        /// </summary>
        private static string GetSubject(string subject, string type = "(Archived On {0})")
        {
            // The month name comes from the current culture while the regex accepts any three
            // letters, so stamps in other languages are matched as well.
            var replacement = string.Format(type, DateTime.UtcNow.ToString("MMM dd, yyyy"));
            if(string.IsNullOrWhiteSpace(subject))
                return replacement;
            // The format is turned into a literal regex by escaping regex metacharacters, and the
            // escaped "{0}" is then swapped for a "Mmm dd, yyyy" date pattern. An earlier archive
            // stamp is therefore replaced with today's date instead of being appended again.
            var regex = new Regex(String.Concat(type.Select(c => String.Concat(".$^{[(|)]}*+?\\".Contains(c) ? "\\" : "", c.ToString()))).Replace(@"\{0\}", @"(?<date>[a-zA-Z]{3} \d{2}, \d{4})"), RegexOptions.IgnoreCase);
            if(regex.IsMatch(subject))
                return regex.Replace(subject, replacement);
            // A custom SubjectType also replaces a stamp left by the default format, so a subject
            // never carries both.
            if(type != "(Archived On {0})")
            {
                regex = new Regex(String.Concat("(Archived On {0})".Select(c => String.Concat(".$^{[(|)]}*+?\\".Contains(c) ? "\\" : "", c.ToString()))).Replace(@"\{0\}", @"(?<date>[a-zA-Z]{3} \d{2}, \d{4})"), RegexOptions.IgnoreCase);
                if(regex.IsMatch(subject))
                    return regex.Replace(subject, replacement);
            }
            // With no stamp found, the new one is appended after a space. A blank subject becomes
            // only the stamp.
            return $"{subject} {replacement}";
        }
        #endregion
        /// <summary>
        /// Handles an attached or extracted .msg file. It is saved to a temporary file, reopened as
        /// an Outlook item and archived into its own child node with the same profile, so the
        /// message's own attachments are processed the same way. It returns that inner count, or 0
        /// on failure or when Create gives no OutlookObject.
        /// </summary>
        private int ProcessMsgChildObject(OutlookChildObject childObject, OutlookProfile profile, IZipStoreCreator zipStoreCreator)
        {
            // The temporary .msg is deleted in the finally block whether or not processing
            // succeeds.
            var path = PathUtil.GetChildPath(Path.GetTempPath(), new string[] { $"{IdUtil.GetId()}.msg" });
            log.DebugFormat("path: {0}", path);
            childObject.Save(path);
            try
            {
                // Opening the saved file as a template gives a separate in-memory item, apart from
                // the parent message.
                var item = Application.CreateItemFromTemplate(path);
                if(OutlookObject.Create(item) is OutlookObject outlookObject)
                    try
                    {
                        // Items created from a template get a fresh id and their own child node,
                        // so they do not collide with the parent's keys.
                        outlookObject.EntryID = IdUtil.GetId();
                        // The child node takes a new id, the .msg extension and the message
                        // subject. Reassigning the parameter makes ProcessOutlookObject write into
                        // the child, while the caller still holds the parent.
                        zipStoreCreator = zipStoreCreator.AddChild(IdUtil.GetId(), Path.GetExtension(path), outlookObject.Subject);
                        return ProcessOutlookObject(outlookObject, profile, zipStoreCreator);
                    }
                    finally
                    {
                        outlookObject.Dispose();
                    }
            }
            catch(Exception ex)
            {
                log.Error("Error processing object", ex);
                // Errors are collected on the top-level object instead of thrown, so one bad
                // attachment does not stop its siblings.
                childObject.Parent.Exceptions.Add(ex);
            }
            finally
            {
                try
                {
                    File.Delete(path);
                }
                catch(Exception ex)
                {
                    log.Error(String.Format("Delete error (path: {0})", path), ex);
                }
            }
            // Reached when processing failed or when Create returned no OutlookObject.
            return 0;
        }
        /// <summary>
        /// Saves an archive attachment next to a new temporary directory, extracts the entries with
        /// listed extensions into it and sends each extracted file back through ProcessChildObject
        /// with the same properties. It returns the sum of their counts, which is 0 when nothing
        /// qualifies.
        /// </summary>
        private int ProcessZipChildObject(OutlookChildObject childObject, OutlookProfile profile, IZipStoreCreator zipStoreCreator, List<global::Configuration.Property> properties)
        {
            var processedCount = 0;
            var id = IdUtil.GetId();
            var destinationPath = PathUtil.GetChildPath(Path.GetTempPath(), new string[] { id });
            log.DebugFormat("destinationPath: {0}", destinationPath);
            Directory.CreateDirectory(destinationPath);
            // The saved archive sits next to its extraction directory under the same random id,
            // and both are deleted afterwards.
            var path = String.Concat(destinationPath, Path.GetExtension(childObject.Uri));
            log.DebugFormat("path: {0}", path);
            childObject.Save(path);
            try
            {
                using(var extractorStore = ExtractorStore.Create(ZipExtractor.extractionTypes))
                {
                    Action<ExtractorEventArgs> found = e =>
                    {
                        var extension = Path.GetExtension(e.Uri);
                        // Only listed extensions are extracted. Others get a null DestinationPath
                        // and are skipped. The extension is upper-cased and wrapped in bars so
                        // "PDF" cannot match inside a longer name.
                        if(string.IsNullOrWhiteSpace(extension) || !"|DWFX|XPS|XAML|TIF|TIFF|BMP|GIF|JPEG|JPG|PNG|CSV|XLS|XLSB|XLSM|XLSX|MSG|PPT|PPTM|PPTX|DOC|DOCM|DOCX|HTM|HTML|EML|MHT|RTF|TXT|WPS|WDP|PDF|".Contains(String.Concat("|", extension.Substring(1).ToUpperInvariant(), "|")))
                            e.DestinationPath = null;
                        else
                        {
                            e.DestinationPath = destinationPath;
                            e.Type = AddType.Overwrite;
                        }
                    };
                    extractorStore.Found += (_, e) => found(e);
                    Action<ExtractorEventArgs> extracted = e =>
                    {
                        try
                        {
                            // Extracted files go back through ProcessChildObject, so nested
                            // messages and archives are handled recursively. A failure on one
                            // entry is recorded and extraction goes on.
                            processedCount += ProcessChildObject(new OutlookChildObject(e.DestinationPath, childObject.Parent), profile, zipStoreCreator, properties);
                        }
                        catch(Exception ex)
                        {
                            log.Error(String.Format("Error processing object (e.DestinationPath: {0})", e.DestinationPath), ex);
                            childObject.Parent.Exceptions.Add(ex);
                        }
                    };
                    extractorStore.Extracted += (_, e) => extracted(e);
                    try
                    {
                        // Traversal runs to the end with no cancellation, and the Found and
                        // Extracted callbacks above fire during it.
                        extractorStore.Traverse(path, System.Threading.CancellationToken.None);
                    }
                    finally
                    {
                        extractorStore.Extracted -= (_, e) => extracted(e);
                        extractorStore.Found -= (_, e) => found(e);
                    }
                }
            }
            catch(Exception ex)
            {
                log.Error("Error processing object", ex);
                childObject.Parent.Exceptions.Add(ex);
            }
            finally
            {
                try
                {
                    FileUtil.Delete(path);
                    FileUtil.Delete(destinationPath, true, true);
                }
                catch(Exception ex)
                {
                    log.Error(String.Format("Delete error (path: {0}, destinationPath: {1})", path, destinationPath), ex);
                }
            }
            return processedCount;
        }
        /// <summary>
        /// Adds an ordinary attachment as its own child node. Every accumulated property is copied
        /// onto that node, and the file is added under "convertable/" plus its name with
        /// childObject.Save as its writer.
        /// </summary>
        private static IZipStoreCreator AddChild(OutlookChildObject childObject, IZipStoreCreator zipStoreCreator, List<global::Configuration.Property> properties)
        {
            zipStoreCreator = zipStoreCreator.AddChild(IdUtil.GetId(), Path.GetExtension(childObject.Uri), childObject.Uri);
            properties.ForEach(p => zipStoreCreator[p.Id] = p.Value);
            zipStoreCreator.AddFile($"convertable/{childObject.Uri}", childObject.Save);
            return zipStoreCreator;
        }
        /// <summary>
        /// Dispatches one child by kind: .msg files go through as full Outlook items, archives are
        /// unpacked, and anything else is added directly.
        /// </summary>
        private int ProcessChildObject(OutlookChildObject childObject, OutlookProfile profile, IZipStoreCreator zipStoreCreator, List<global::Configuration.Property> properties)
        {
            if(childObject.IsMsg)
                return ProcessMsgChildObject(childObject, profile, zipStoreCreator);
            else if(childObject.IsZip)
                return ProcessZipChildObject(childObject, profile, zipStoreCreator, properties);
            // Ordinary attachments are added as convertible files carrying the accumulated
            // properties and count as 1.
            AddChild(childObject, zipStoreCreator, properties);
            return 1;
        }
        /// <summary>
        /// Children arrive already filtered by the profile's exclude filter and size thresholds, so
        /// excluded attachments never count.
        /// </summary>
        private int ProcessChildObjects(OutlookObject outlookObject, OutlookProfile profile, IZipStoreCreator zipStoreCreator, List<global::Configuration.Property> properties)
        {
            var processedCount = 0;
            foreach(var childObject in outlookObject.GetChildObjects(profile.GetExcludeFilter(), profile.GetSizeThresholds()))
                try
                {
                    processedCount += ProcessChildObject(childObject, profile, zipStoreCreator, properties);
                }
                finally
                {
                    // Each child is disposed even when processing throws, which releases its COM
                    // reference.
                    childObject.Dispose();
                }
            return processedCount;
        }
        private static string GetUri(OutlookObject outlookObject, string extension)
        {
            // A null subject is treated as empty, which leads to the Untitled branch below.
            var uri = (outlookObject.Subject ?? "").ReplaceIllegalCharacters();
            log.DebugFormat("uri: {0}, extension: {1}", uri, extension);
            // The subject is cut to at most 79 characters before the extension. A subject that is
            // empty or only dashes after cleaning becomes "Untitled " plus a UTC timestamp, for
            // example "Untitled 20240101120000.doc".
            return String.Concat(string.IsNullOrWhiteSpace(uri.Replace('-', ' ')) ? $"Untitled {DateTime.UtcNow.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture)}" : (uri.Length > 79 ? uri.Substring(0, 79) : uri), extension);
        }
        /// <summary>
        /// Fills the store for one Outlook item. Every property is written onto the store, the body
        /// is added as a .doc with the original optionally alongside it, and then the attachments
        /// follow. The filtered properties list is what ordinary attachments receive in AddChild.
        /// The result is 1 for the body plus the attachment count.
        /// </summary>
        private int ProcessOutlookObject(OutlookObject outlookObject, OutlookProfile profile, IZipStoreCreator zipStoreCreator)
        {
            // Property order is created properties, then profile properties, then the item's own.
            // Later entries with the same id overwrite earlier ones in zipStoreCreator.
            var objectProperties = GetCreatedProperties();
            // The Where lambda runs for its side effects when ToList forces it. A dropped
            // description entry also stays out of the list handed to attachments.
            var properties = objectProperties.Concat(profile.Properties == null ? outlookObject.GetProperties() : profile.Properties.Concat(outlookObject.GetProperties())).Where(p =>
            {
                var id = p.Id;
                // The description placeholder is renamed to the profile's DescriptionPropertyId,
                // or dropped when none is set. The rename changes p.Id on the profile's own
                // property object.
                if(id == "-at-description")
                {
                    if(string.IsNullOrWhiteSpace(profile.DescriptionPropertyId))
                        return false;
                    zipStoreCreator[p.Id = id = profile.DescriptionPropertyId] = p.Value;
                }
                else
                    zipStoreCreator[p.Id] = p.Value;
                return true;
            }).ToList();
            // The same name is used for the .doc copy and, with its extension changed to .msg, for
            // the original.
            var uri = GetUri(outlookObject, ".doc");
            var processedCount = 0;
            // BODY and ATTACHMENTS are flags. Each one present adds to the count, so a body-only
            // archive counts 1.
            var archivingOptions = (ArchivingOptions)profile.ArchivingOptions;
            if(archivingOptions.HasFlag(ArchivingOptions.BODY))
            {
                zipStoreCreator.AddFile($"convertable/{uri}", p => outlookObject.SaveAs(p, Microsoft.Office.Interop.Outlook.OlSaveAsType.olDoc));
                if(profile.ArchiveOriginal)
                {
                    var type = Microsoft.Office.Interop.Outlook.OlSaveAsType.olMSGUnicode;
                    // An advanced option may pick another save format for the original. An
                    // unparsable value falls back to Unicode MSG, and the entry keeps the ".msg"
                    // extension either way.
                    if(profile.GetAdvancedOptionDict() is Dictionary<string, string> dictionary && dictionary.TryGetValue("OlSaveAsType", out var value))
                        type = Enum.TryParse(value, out type) ? type : Microsoft.Office.Interop.Outlook.OlSaveAsType.olMSGUnicode;
                    zipStoreCreator.AddFile($"original/{Path.ChangeExtension(uri, ".msg")}", p => outlookObject.SaveAs(p, type));
                }
                processedCount++;
            }
            if(archivingOptions.HasFlag(ArchivingOptions.ATTACHMENTS))
                processedCount += ProcessChildObjects(outlookObject, profile, zipStoreCreator, properties);
            return processedCount;
        }
        private IExportController exportController;
        /// <summary>
        /// Creates the zip store for one item under the profile's DestinationPath joined with path,
        /// fills it through ProcessOutlookObject and hands it to export. It returns the processed
        /// count, or 0 on failure. On failure the exception is recorded on the item, so SetArchived
        /// keeps its key in the error log.
        /// </summary>
        private int ExportOutlookObject(OutlookObject outlookObject, OutlookProfile profile, string path)
        {
            string id = null;
            // A per-item id injected at send time becomes the archive id and is removed from the
            // profile, so it is used only once.
            if(profile.Properties?.FirstOrDefault(p => p.Id == Archive.Data.Properties.id) is global::Configuration.Property pid)
            {
                id = (string)pid.Value;
                profile.Properties.Remove(pid);
            }
            var zipStoreCreator = ZipStoreCreator.Create(id ?? IdUtil.GetId(), ".msg", PathUtil.GetChildPath(profile.DestinationPath, new string[] { path }), PluginArchiver.Configuration.Configuration.rootPath);
            try
            {
                var processedCount = ProcessOutlookObject(outlookObject, profile, zipStoreCreator);
                if(exportController != null)
                {
                    // When the export queue refuses the entry, an error is shown and 0 is
                    // returned, so the caller treats the item as not processed.
                    if(exportController.Enqueue(zipStoreCreator))
                        return processedCount;
                    OutlookUtil.DisplayReportError(new InvalidOperationException("Export controller error. Restart the application"));
                }
                else
                {
                    // With no controller, export runs synchronously on this thread.
                    ExportController.Export(zipStoreCreator);
                    return processedCount;
                }
            }
            catch(Exception ex)
            {
                log.Error("Error processing object", ex);
                outlookObject.Exceptions.Add(ex);
            }
            return 0;
        }
        /// <summary>
        /// Runs only the steps the profile asks for. The "-at-archived" date needs ArchiveDate, the
        /// subject change needs Subject, and Save runs when either of them did. The timer also
        /// calls this directly, passing the same profile object on each tick.
        /// </summary>
        private void SetArchived(OutlookObject outlookObject, long key, OutlookProfile profile)
        {
            log.DebugFormat($"key: {{0}}, {nameof(SetArchived)}-profile: {{1}}", key, profile);
            var errorLog = ErrorLog;
            if(!errorLog.ContainsKey(key))
            {
                // The timer path calls this method without ProcessObject, so the key may be absent
                // and starts at 2.
                errorLog.Add(key, 2);
                errorLog.Flush();
            }
            try
            {
                if(profile.ArchiveDate.HasValue)
                {
                    outlookObject.SetExtendedProperty("-at-archived", Microsoft.Office.Interop.Outlook.OlUserPropertyType.olDateTime, profile.ArchiveDate, 3);
                    errorLog[key] = 3;
                }
                if(!String.IsNullOrWhiteSpace(profile.Subject))
                {
                    try
                    {
                        outlookObject.Subject = profile.Subject;
                    }
                    catch(COMException ex)
                    {
                        // Only subject-update COM errors matching these bits are logged and
                        // tolerated. Any other code propagates.
                        if((ex.ErrorCode & 0x20009) == 0)
                            throw;
                        log.Error(String.Format("Error updating subject (key: {0}, outlookObject.EntryID: {1}, outlookObject.Subject: {2})", key, outlookObject.EntryID, outlookObject.Subject), ex);
                    }
                    log.DebugFormat("outlookObject.Subject: {0}", outlookObject.Subject);
                    errorLog[key] = 4;
                }
                if(profile.ArchiveDate.HasValue || !String.IsNullOrWhiteSpace(profile.Subject))
                {
                    outlookObject.Save();
                    errorLog[key] = 5;
                }
                // With partial failures the key stays in the log and blocks re-archiving. A clean
                // run removes it.
                if(outlookObject.Exceptions.Count > 0)
                    log.Error(String.Format("Error processing object (key: {0}, outlookObject.EntryID: {1}, outlookObject.Subject: {2})", key, outlookObject.EntryID, outlookObject.Subject), new AggregateException(outlookObject.Exceptions));
                else
                    errorLog.Delete(key);
            }
            catch(COMException ex)
            {
                // This single COM code is absorbed: the key is dropped and the item refreshed. All
                // other COM errors propagate.
                if(ex.ErrorCode != -2147221239)
                    throw;
                log.Debug(ex);
                errorLog.Delete(key);
                outlookObject.Refresh();
            }
        }
        /// <summary>
        /// Archives one item with a resolved profile. It records stage 1, exports, records stage 2,
        /// sets the stamp date and subject on the profile in place, and then hands off to
        /// SetArchived. Exceptions are not caught here. The finally only flushes, so a failing key
        /// stays in the log.
        /// </summary>
        private int ProcessObject(OutlookObject outlookObject, string path, long key, OutlookProfile profile)
        {
            log.DebugFormat("path: {0}, key: {1}, profile: {2}", path, key, profile);
            var processedCount = 0;
            var errorLog = ErrorLog;
            // The error log records progress for this key: 1 before export, 2 after export, then 3
            // to 5 in SetArchived. A key is removed only when everything succeeds. The flush comes
            // before export so a crash leaves the key recorded.
            errorLog.Add(key, 1);
            errorLog.Flush();
            try
            {
                processedCount = ExportOutlookObject(outlookObject, profile, path);
                log.DebugFormat("processedCount: {0}", processedCount);
                errorLog[key] = 2;
                // With SetArchived off, ArchiveDate keeps whatever value the profile already
                // holds.
                if(profile.SetArchived)
                    profile.ArchiveDate = DateTime.UtcNow;
                if(!String.IsNullOrWhiteSpace(profile.SubjectType))
                    profile.Subject = GetSubject(outlookObject.Subject, profile.SubjectType);
                SetArchived(outlookObject, key, profile);
            }
            finally
            {
                errorLog.Flush();
            }
            return processedCount;
        }
        /// <summary>
        /// Per-item callback for ProgressDialog.ProcessObjects. It skips items that are not an
        /// OutlookObject and keys still in the error log, applies the re-archive rule, resolves the
        /// profile from tracking text or dialogs, and then calls the key-based overload. It returns
        /// 0 whenever the item is skipped.
        /// </summary>
        private int ProcessObject(object item, string path, UI.ProgressDialog progressDialog)
        {
            var processedCount = 0;
            if(item is OutlookObject)
            {
                var outlookObject = (OutlookObject)item;
                var key = HashUtil.GetHashCode(outlookObject.EntryID);
                log.DebugFormat("key: {0}, outlookObject.EntryID: {1}", key, outlookObject.EntryID);
                var errorLog = ErrorLog;
                // Keys still in the error log are never processed again until the log is cleared.
                if(errorLog.ContainsKey(key))
                    log.ErrorFormat("Object listed in error log (key: {0}, outlookObject.EntryID: {1})", key, outlookObject.EntryID);
                else
                {
                    // The dialog's profile is shared across the whole run, so answers applied to
                    // it, such as ApplyToAll choices, also affect later items.
                    var profile = progressDialog.Profile;
                    // Items already stamped as archived are skipped, asked about or redone
                    // according to the ReArchive setting. Unstamped items are always archived.
                    var archive = profile.GetReArchiveType() == ReArchiveType.YES;
                    if(!archive)
                    {
                        var archiveDate = (DateTime?)outlookObject.GetExtendedProperty("-at-archived", Microsoft.Office.Interop.Outlook.OlUserPropertyType.olDateTime);
                        log.DebugFormat("archiveDate: {0}", archiveDate);
                        if(archiveDate.HasValue)
                        {
                            // With ASK, Yes archives this item, and ApplyToAll then sets the run
                            // to YES or NO so later items skip the question. With NO, items
                            // already stamped are skipped.
                            if(profile.GetReArchiveType() == ReArchiveType.ASK)
                                using(var reArchiveDialog = new ReArchiveDialog(true))
                                    if(reArchiveDialog.ShowDialog() == DialogResult.Yes)
                                    {
                                        archive = true;
                                        if(reArchiveDialog.ApplyToAll)
                                            profile.ReArchiveType = ReArchiveType.YES.ToString();
                                    }
                                    else if(reArchiveDialog.ApplyToAll)
                                        profile.ReArchiveType = ReArchiveType.NO.ToString();
                        }
                        else
                            archive = true;
                    }
                    if(archive)
                    {
                        var archiveType = (ArchiveType)profile.ArchiveType;
                        log.DebugFormat("archiveType: {0}", archiveType);
                        if(archiveType != ArchiveType.None)
                        {
                            var configuration = OutlookConfiguration.Current;
                            string description = null;
                            // Tracking text in the item can name a profile and options. An enabled
                            // profile named there is cloned and replaces the run's profile for
                            // this item only.
                            var topId = outlookObject.GetTopId(configuration.TrackingType, out var profileId, out var archivingOptions);
                            log.DebugFormat("topId: {0}, profileId: {1}, archivingOptions: {2}", topId, profileId, archivingOptions);
                            if(!string.IsNullOrWhiteSpace(profileId))
                                profile = configuration.GetEnabledProfile(profileId)?.Clone() ?? profile;
                            // This is the same decision as in Application_ItemSend, but it uses
                            // the profile's ArchiveType instead of the send setting.
                            if(archiveType != ArchiveType.Archive)
                                if(archiveType.HasFlag(ArchiveType.Ask) || archiveType.HasFlag(ArchiveType.Profile))
                                {
                                    if(string.IsNullOrWhiteSpace(topId))
                                    {
                                        if(archiveType.HasFlag(ArchiveType.Profile))
                                        {
                                            // The dialog opens on the configured profile with this
                                            // id, the item's options or else the profile's, and no
                                            // description yet.
                                            using(var profileDialog = new ProfileDialog(configuration.Profiles, typeof(ArchivingOptions), configuration.GetProfile(profile.Id), archivingOptions ?? profile.ArchivingOptions, description, true))
                                                if(profileDialog.ShowDialog() == DialogResult.Yes)
                                                {
                                                    var reArchiveType = profile.ReArchiveType;
                                                    profile = ((OutlookProfile)profileDialog.SelectedProfile).Clone();
                                                    archivingOptions = profileDialog.ArchivingOptions;
                                                    description = profileDialog.Description;
                                                    if(profileDialog.ApplyToAll)
                                                    {
                                                        // ApplyToAll forces Archive, so the rest of the run
                                                        // skips the dialog but keeps the earlier ReArchive
                                                        // choice.
                                                        profile.ArchiveType = (int)ArchiveType.Archive;
                                                        progressDialog.Profile = profile;
                                                        progressDialog.Profile.ReArchiveType = reArchiveType;
                                                    }
                                                }
                                                else
                                                {
                                                    // Cancelling with ApplyToAll stops the whole run.
                                                    // Without ApplyToAll, only this item is skipped.
                                                    if(profileDialog.ApplyToAll)
                                                        progressDialog.Cancel();
                                                    return processedCount;
                                                }
                                        }
                                        else if(MessageBox.Show(PluginArchiverUI.Localization.Resources.Get("ARCHIVE_OBJECT_QUESTION"), Resources.Get("ARCHIVER_CAPTION"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                                            return processedCount;
                                    }
                                }
                                else if(string.IsNullOrWhiteSpace(topId))
                                    return processedCount;
                            log.DebugFormat("profile: {0}, archivingOptions: {1}, description: {2}", profile, archivingOptions, description);
                            if(archivingOptions.HasValue)
                                profile.ArchivingOptions = archivingOptions.Value;
                            profile.Properties = profile.Properties ?? new List<global::Configuration.Property>();
                            // An existing description property is overwritten in place. A new one
                            // is added only when none exists.
                            if(description != null && !profile.Properties.Any(p =>
                                 {
                                     if(p.Id != "-at-description")
                                         return false;
                                     p.Value = description;
                                     return true;
                                 }))
                                profile.Properties.Add(new global::Configuration.Property("-at-description", description));
                        }
                        else
                            return processedCount;
                        processedCount = ProcessObject(outlookObject, path, key, profile);
                    }
                }
            }
            return processedCount;
        }

        /// <summary>
        /// Looks an item up by EntryID in the current session. Every failure returns null, so
        /// callers only test for null.
        /// </summary>
        public object GetObject(string entryId)
        {
            try
            {
                return Application.Session.GetItemFromID(entryId);
            }
            catch(Exception ex)
            {
                // This COM code is logged at debug level only, and null is returned the same way
                // as for other failures.
                if((ex is COMException) && (((COMException)ex).ErrorCode == -2147221233))
                    log.Debug($"Object {entryId} not found, this could be because of rules or secondary accounts", ex);
                else
                    log.Error(ex);
            }
            return null;
        }
        /// <summary>
        /// Archives newly arrived mail with the profile of the first enabled Inbox hot folder.
        /// Items go straight to ExportOutlookObject, so there is no error-log entry, no re-archive
        /// check, no stamp and no subject change here, and the profile is used without cloning.
        /// </summary>
        private void Application_NewMailEx(string EntryIDCollection)
        {
            try
            {
                // Outlook passes the new items' EntryIDs as one comma-separated string.
                var entryIds = EntryIDCollection.Split(',');
                log.DebugFormat("entryIds.Length: {0}", entryIds.Length);
                // Only the first enabled Inbox hot folder is used for new mail.
                if(entryIds.Length != 0)
                {
                    var hotFolder = OutlookConfiguration.GetCurrent().GetEnabledHotFolders().FirstOrDefault(f => f.GetHotFolderType().Equals(HotFolderType.Inbox));
                    log.DebugFormat($"{nameof(hotFolder)}: {{0}}", hotFolder);
                    if(hotFolder != null)
                    {
                        var profile = hotFolder.GetProfile();
                        log.DebugFormat("profile: {0}", profile);
                        if(profile != null)
                        {
                            var collectCount = 0;
                            // Ids that cannot be resolved are dropped by the null filter before
                            // any processing.
                            foreach(var item in entryIds.Select(i => GetObject(i)).Where(o => o != null))
                                try
                                {
                                    if(OutlookObject.Create(item) is OutlookObject outlookObject)
                                        try
                                        {
                                            var processedCount = ExportOutlookObject(outlookObject, profile, null);
                                            log.DebugFormat("processedCount: {0}", processedCount);
                                        }
                                        finally
                                        {
                                            outlookObject.Dispose();
                                        }
                                }
                                finally
                                {
                                    // A collection is forced once the counter passes 99, which
                                    // first happens on the 101st item. The final collection
                                    // afterwards releases the remaining COM wrappers.
                                    if(collectCount++ > 99)
                                    {
                                        collectCount = 0;
                                        GC.Collect();
                                        GC.WaitForPendingFinalizers();
                                    }
                                }
                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                log.Error(ex);
                OutlookUtil.DisplayReportError(ex);
            }
        }
        /// <summary>
        /// Archives the selected items with the given options. The profile is cloned and its
        /// options overwritten, then ProgressDialog feeds each selected item to ProcessObject.
        /// profileId is null from the command bar, and the ribbon's base menu passes an empty one.
        /// An empty selection does nothing, and a null profile is reported as disabled.
        /// </summary>
        private void ArchiveSelectedObjects(Microsoft.Office.Interop.Outlook.Selection selection, ArchivingOptions archivingOptions, string profileId = null)
        {
            try
            {
                var count = selection.Count;
                log.DebugFormat("count: {0}, archivingOptions: {1}", count, archivingOptions);
                if(count > 0)
                {
                    var profile = OutlookConfiguration.GetCurrent().GetEnabledProfile(profileId);
                    log.DebugFormat("profile: {0}", profile);
                    if(profile != null)
                    {
                        profile = profile.Clone();
                        profile.ArchivingOptions = (int)archivingOptions;
                        using(var progressDialog = new UI.ProgressDialog(false, profile))
                            try
                            {
                                progressDialog.Show();
                                progressDialog.Initialize(count, null);
                                progressDialog.ProcessObjects(selection, ProcessObject);
                            }
                            finally
                            {
                                progressDialog.Stop();
                            }
                    }
                    else
                        throw new InvalidOperationException(PluginArchiverUI.Localization.Resources.Get("DISABLED_PROFILE_MESSAGE"));
                }
            }
            catch(Exception ex)
            {
                log.Error(ex);
                OutlookUtil.DisplayReportError(ex);
            }
        }
        private void ArchiveButton_Click(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault, ArchivingOptions archivingOptions)
        {
            ArchiveSelectedObjects(ActiveExplorer.Selection, archivingOptions);
        }
        /// <summary>
        /// Resolves a backslash path of folder names to an Outlook folder, starting at a store or
        /// at the given folder. With a start folder, n stays 0, so every segment, the first
        /// included, is looked up beneath it. ArchiveFolder passes a single subfolder name this
        /// way, which is found or created under the parent backup folder.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.MAPIFolder GetFolder(string path, Microsoft.Office.Interop.Outlook.MAPIFolder folder = null, bool create = false)
        {
            log.DebugFormat("path: {0}, create: {1}", path, create);
            if(path.StartsWith(@"\\"))
                path = path.Substring(2);
            var splits = path.Split('\\');
            var n = 0;
            try
            {
                // The first path segment names the store. A leading "\\" is stripped, so
                // "\\Mailbox\Inbox\Sub" resolves Mailbox, then Inbox, then Sub.
                folder = folder ?? Application.Session.Folders[splits[n++]];
            }
            catch(COMException ex)
            {
                log.Debug(ex);
                // A missing store or folder gives null, or with create set, each missing folder is
                // created. Other COM errors propagate.
                if(ex.ErrorCode != -2147221233)
                    throw;
                return null;
            }
            for(var i = n; i < splits.Length; i++)
            {
                log.DebugFormat($"{nameof(splits)}[{{0}}]: {{1}}", i, splits[i]);
                if(folder == null)
                    break;
                try
                {
                    folder = folder.Folders[splits[i]];
                }
                catch(COMException ex)
                {
                    log.Debug(ex);
                    if(ex.ErrorCode != -2147221233)
                        throw;
                    folder = create ? folder.Folders.Add(splits[i]) : null;
                }
            }
            return folder;
        }
        /// <summary>
        /// Processes one folder's items and, when recursive, each subfolder depth first with the
        /// same callback. destFolder is passed by reference because the hot-folder callback
        /// captured that same variable, so it sees the backup folder of the subfolder being
        /// processed. path grows by each subfolder's cleaned name and becomes the store's relative
        /// path in ExportOutlookObject.
        /// </summary>
        private bool ArchiveFolder(
            Microsoft.Office.Interop.Outlook.MAPIFolder folder,
            ref Microsoft.Office.Interop.Outlook.MAPIFolder destFolder,
            string path,
            bool recursive,
            UI.ProgressDialog progressDialog,
            Func<object, string, UI.ProgressDialog, int> processObject)
        {
            log.DebugFormat("path: {0}, recursive: {1}", path, recursive);
            // A true result from ProcessObjects means the run was cancelled, and it ends the whole
            // recursion.
            progressDialog.Initialize(folder.Items.Count, path);
            if(progressDialog.ProcessObjects(folder, processObject))
                return true;
            if(recursive)
            {
                var parentDestFolder = destFolder;
                foreach(Microsoft.Office.Interop.Outlook.MAPIFolder mapiFolder in folder.Folders.OfType<Microsoft.Office.Interop.Outlook.MAPIFolder>())
                {
                    var destPath = mapiFolder.Name;
                    log.DebugFormat("destPath: {0}", destPath);
                    // Each subfolder is mirrored under the backup folder, created as needed, when
                    // a backup folder is given.
                    destFolder = parentDestFolder == null ? null : GetFolder(destPath, parentDestFolder, true);
                    if(ArchiveFolder(mapiFolder, ref destFolder, path == null ? null : PathUtil.GetChildPath(path, new string[] { destPath.ReplaceIllegalCharacters() }), recursive, progressDialog, processObject))
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Archives a folder the user picked. With no profile id, a hot folder configured for this
        /// FolderPath supplies the profile and the Recursive flag. With a profile id, that profile
        /// is used and the folder is always walked recursively.
        /// </summary>
        private void ArchiveSelectedFolder(Microsoft.Office.Interop.Outlook.MAPIFolder folder, ArchivingOptions archivingOptions, string profileId = null)
        {
            try
            {
                log.DebugFormat("folder.FolderPath: {0}", folder.FolderPath);
                var configuration = OutlookConfiguration.GetCurrent();
                var hotFolder = string.IsNullOrWhiteSpace(profileId) ? configuration.GetEnabledHotFolder(folder.FolderPath) : null;
                log.DebugFormat($"{nameof(hotFolder)}: {{0}}", hotFolder);
                var profile = (hotFolder != null ? hotFolder.GetProfile() : configuration.GetEnabledProfile(profileId));
                log.DebugFormat("profile: {0}", profile);
                if(profile != null)
                {
                    profile = profile.Clone();
                    profile.ArchivingOptions = (int)archivingOptions;
                    using(var progressDialog = new UI.ProgressDialog(false, profile))
                        try
                        {
                            progressDialog.Show();
                            Microsoft.Office.Interop.Outlook.MAPIFolder destFolder = null;
                            // Manual folder archiving recurses unless a matching hot folder says
                            // otherwise. No backup folder is used here.
                            ArchiveFolder(folder, ref destFolder, "", hotFolder != null ? hotFolder.Recursive : true, progressDialog, ProcessObject);
                        }
                        finally
                        {
                            progressDialog.Stop();
                        }
                }
                else
                    throw new InvalidOperationException(PluginArchiverUI.Localization.Resources.Get("DISABLED_PROFILE_MESSAGE"));
            }
            catch(Exception ex)
            {
                log.Error(ex);
                OutlookUtil.DisplayReportError(ex);
            }
        }
        private void ArchiveFolderButton_Click(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault, ArchivingOptions archivingOptions)
        {
            ArchiveSelectedFolder(ActiveExplorer.CurrentFolder, archivingOptions);
        }
        private void ExploreToLogPathButton_Click(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            try
            {
                var logFile = LogManager.GetRepository().GetAppenders().OfType<FileAppender>().FirstOrDefault()?.File;
                log.DebugFormat("logFile: {0}", logFile);
                // Selects the first file appender's log in Explorer. With none, the path is empty.
                System.Diagnostics.Process.Start("explorer.exe", $"/select, \"{logFile}\"");
            }
            catch(Exception ex)
            {
                log.Error(ex);
                OutlookUtil.DisplayReportError(ex);
            }
        }
        /// <summary>
        /// Opens Explorer with the root path selected, so the folder is shown inside its parent.
        /// </summary>
        private void ExploreToRootPathButton_Click(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            try
            {
                log.DebugFormat("rootPath: {0}", PluginArchiver.Configuration.Configuration.rootPath);
                System.Diagnostics.Process.Start("explorer.exe", $"/select, \"{PluginArchiver.Configuration.Configuration.rootPath}\"");
            }
            catch(Exception ex)
            {
                log.Error(ex);
                OutlookUtil.DisplayReportError(ex);
            }
        }
        private void ReportIssueButton_Click(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            try
            {
                OutlookUtil.ReportIssue(null);
            }
            catch(Exception ex)
            {
                log.Error(ex);
                OutlookUtil.DisplayReportError(ex);
            }
        }
        private void ClearErrorLogButton_Click(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            try
            {
                // The getter runs first so the log exists before it is disposed. The count shown
                // is taken before deletion.
                var count = ErrorLog.Count;
                log.DebugFormat("count: {0}", count);
                errorLog.Dispose();
                errorLog = null;
                var errorLogPath = PathUtil.GetChildPath(PluginArchiver.Configuration.Configuration.rootPath, new string[] { "outlook-error-log.bin" });
                log.DebugFormat("errorLogPath: {0}", errorLogPath);
                // Once the file is gone, the next ErrorLog read creates an empty log, so every
                // item that was listed can be archived again.
                File.Delete(errorLogPath);
                DisplayInfo(PluginArchiverUI.Localization.Resources.Get("ERRORS_CLEARED_FORMAT", count), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch(Exception ex)
            {
                log.Error(ex);
                OutlookUtil.DisplayReportError(ex);
            }
        }
        /// <summary>
        /// Opens the configuration. With no editor set, the file opens with its associated program.
        /// A custom editor is started with the file path. The default editor's executable is
        /// resolved relative to configPath and gets the path plus "outlook".
        /// </summary>
        private void OptionsButton_Click(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            try
            {
                var configEditor = OutlookConfiguration.GetCurrent().ConfigEditor;
                log.DebugFormat("configEditor: {0}", configEditor);
                if(string.IsNullOrWhiteSpace(configEditor))
                    System.Diagnostics.Process.Start(PluginArchiver.Configuration.Configuration.configurationPath);
                else if(configEditor != PluginArchiver.Configuration.Configuration.defaultConfigEditor)
                    System.Diagnostics.Process.Start(configEditor, $"\"{PluginArchiver.Configuration.Configuration.configurationPath}\"");
                else
                    System.Diagnostics.Process.Start(PathUtil.GetParentPath(PluginArchiver.Configuration.Configuration.configPath, configEditor), $"\"{PluginArchiver.Configuration.Configuration.configurationPath}\" outlook");
            }
            catch(Exception ex)
            {
                log.Error(ex);
                OutlookUtil.DisplayReportError(ex);
                // On any failure the configuration file is opened with its associated program
                // instead.
                try
                {
                    System.Diagnostics.Process.Start(PluginArchiver.Configuration.Configuration.configurationPath);
                }
                catch(Exception e)
                {
                    log.Error(e);
                }
            }
        }
        /// <summary>
        /// This reload does not touch the initialized flag or the zip-store switch, which keep the
        /// values set by InitConfiguration.
        /// </summary>
        private void UserSettingsButton_Click(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            try
            {
                using(var userSettingsDialog = new UserSettingsDialog())
                    if(userSettingsDialog.ShowDialog() == DialogResult.OK)
                    {
                        PluginArchiver.Configuration.Configuration.UserSettings = userSettingsDialog.GetUserSettings();
                        // Configuration and resources are reloaded for the same MAPI profile so
                        // new user settings take effect without a restart.
                        OfficeConfiguration<OutlookConfiguration>.Initialize($"{new Uri(assembly.CodeBase).LocalPath}.config", SysInfoUtil.EnvInfoArgs.Concat(new string[] { mapiProfile }).ToArray());
                        var lang = PluginArchiver.Configuration.Configuration.Language;
                        var cultureInfo = CultureInfo.GetCultures(CultureTypes.NeutralCultures)
                                            .Where(ci => string.Equals(ci.ThreeLetterISOLanguageName, lang, StringComparison.OrdinalIgnoreCase))
                                            .FirstOrDefault();
                        PluginArchiverUI.Localization.Resources.Initialize(assembly, cultureInfo);
                        UpdateUI();
                    }
            }
            catch(Exception ex)
            {
                log.Error(ex);
                OutlookUtil.DisplayReportError(ex);
            }
        }
        /// <summary>
        /// Archives a hot Outlook folder for the timer. It clones the folder's profile, resolves an
        /// optional backup folder and runs the folder walk with a callback that moves or deletes
        /// each archived item. It does nothing when the hot folder has no profile.
        /// </summary>
        private void ArchiveFolder(Microsoft.Office.Interop.Outlook.MAPIFolder folder, OutlookArchiver.Configuration.HotFolder hotFolder, bool visible = true, bool nodialog = false)
        {
            log.DebugFormat("hotFolder: {0}, visible: {1}, nodialog: {2}", hotFolder, visible, nodialog);
            var profile = hotFolder.GetProfile();
            log.DebugFormat("profile: {0}", profile);
            if(profile != null)
            {
                profile = profile.Clone();
                // Unattended runs cannot show the re-archive question, so ASK becomes NO.
                if((!visible) && (profile.GetReArchiveType() == ReArchiveType.ASK))
                    profile.ReArchiveType = ReArchiveType.NO.ToString();
                // nodialog goes to the ProgressDialog constructor, and visible decides whether the
                // dialog is shown.
                using(var progressDialog = new UI.ProgressDialog(nodialog, profile))
                    try
                    {
                        if(visible)
                            progressDialog.Show();
                        // BackupPath is a GetFolder path such as "\\Mailbox\Archive", and any
                        // missing folder along it is created.
                        var destFolder = string.IsNullOrWhiteSpace(hotFolder.BackupPath) ? null : GetFolder(hotFolder.BackupPath, null, true);
                        ArchiveFolder(folder, ref destFolder, "", hotFolder.Recursive, progressDialog, (o, p, d) =>
                        {
                            var processedCount = 0;
                            try
                            {
                                processedCount = ProcessObject(o, p, d);
                                log.DebugFormat("processedCount: {0}", processedCount);
                            }
                            finally
                            {
                                // An item is moved to the backup folder or deleted only when
                                // something was archived. This also runs when processing throws
                                // after a non-zero count.
                                if(processedCount > 0)
                                {
                                    var outlookObject = (OutlookObject)o;
                                    if(destFolder != null)
                                        outlookObject.Move(destFolder);
                                    else
                                        outlookObject.Delete();
                                }
                            }
                            return processedCount;
                        });
                    }
                    finally
                    {
                        progressDialog.Stop();
                    }
            }
        }

        /// <summary>
        /// Archives the .msg files directly inside one directory. Each file is opened as an Outlook
        /// item and then deleted or handed to FileHandler.TryAddToDirectory for the mirrored backup
        /// directory. The item is archived with a fresh EntryID. It returns true when the run was
        /// cancelled.
        /// </summary>
        private bool ArchiveDirectory(OutlookArchiver.Configuration.HotFolder hotFolder, string path, UI.ProgressDialog progressDialog)
        {
            log.DebugFormat("hotFolder: {0}, path: {1}", hotFolder, path);
            var paths = Directory.GetFiles(path, "*.msg");
            // This is the path relative to the hot folder, with a trailing backslash. For Path
            // "C:\In" and path "C:\In\a" it gives "a\"; for the root itself it gives "".
            progressDialog.Initialize(paths.Length, $"{path}\\".Substring(hotFolder.Path.Length + 1));
            var backupPath = string.IsNullOrWhiteSpace(hotFolder.BackupPath) ? null : PathUtil.GetChildPath(hotFolder.BackupPath, new string[] { $"{path}\\".Substring(hotFolder.Path.Length + 1) });
            if(!string.IsNullOrWhiteSpace(backupPath))
            {
                log.DebugFormat("backupPath: {0}", backupPath);
                Directory.CreateDirectory(backupPath);
            }
            log.DebugFormat("backupPath: {0}", backupPath);
            // The first callback turns a path into an item, or null when it cannot be opened, and
            // the second archives that item.
            return progressDialog.ProcessObjects(paths, p =>
            {
                object item = null;
                try
                {
                    item = Application.CreateItemFromTemplate(p);
                }
                catch(Exception ex)
                {
                    log.Error(String.Format("Error creating object (p: {0})", p), ex);
                }
                finally
                {
                    try
                    {
                        // A source file is deleted or moved to the backup only when Outlook could
                        // open it. Unreadable files stay for the next run.
                        if(item != null)
                            if(string.IsNullOrWhiteSpace(backupPath))
                                FileHandler.TryDelete(p);
                            else
                                FileHandler.TryAddToDirectory(p, backupPath, AddType.Overwrite, false, false);
                    }
                    catch(Exception ex)
                    {
                        log.Error(String.Format("Delete/backup error (p: {0}, backupPath: {1})", p, backupPath), ex);
                    }
                }
                return item;
            }, (o, p, d) =>
            {
                // A fresh id gives each file its own error-log key, because ProcessObject hashes
                // EntryID to get the key.
                if(o is OutlookObject)
                    ((OutlookObject)o).EntryID = IdUtil.GetId();
                return ProcessObject(o, p, d);
            });
        }
        /// <summary>
        /// Handles the root first and then, when Recursive, every subdirectory at any depth in one
        /// flat enumeration. A cancel stops the walk at once.
        /// </summary>
        private bool ArchiveDirectory(OutlookArchiver.Configuration.HotFolder hotFolder, UI.ProgressDialog progressDialog)
        {
            log.DebugFormat("hotFolder: {0}", hotFolder);
            if(ArchiveDirectory(hotFolder, hotFolder.Path, progressDialog))
                return true;
            if(hotFolder.Recursive)
                foreach(var path in Directory.EnumerateDirectories(hotFolder.Path, "*", SearchOption.AllDirectories))
                    if(ArchiveDirectory(hotFolder, path, progressDialog))
                        return true;
            return false;
        }

        /// <summary>
        /// Directory counterpart of the hot-folder ArchiveFolder, with the same profile clone,
        /// ASK-to-NO rule and dialog handling. The backup directory is resolved per directory in
        /// the overload above.
        /// </summary>
        private void ArchiveDirectory(OutlookArchiver.Configuration.HotFolder hotFolder, bool visible = true, bool nodialog = false)
        {
            log.DebugFormat("hotFolder: {0}, visible: {1}, nodialog: {2}", hotFolder, visible, nodialog);
            var profile = hotFolder.GetProfile();
            log.DebugFormat("profile: {0}", profile);
            if(profile != null)
            {
                profile = profile.Clone();
                if((!visible) && (profile.GetReArchiveType() == ReArchiveType.ASK))
                    profile.ReArchiveType = ReArchiveType.NO.ToString();
                using(var progressDialog = new UI.ProgressDialog(nodialog, profile))
                    try
                    {
                        if(visible)
                            progressDialog.Show();
                        ArchiveDirectory(hotFolder, progressDialog);
                    }
                    finally
                    {
                        progressDialog.Stop();
                    }
            }
        }

        static private uint GetTotalSeconds(DateTime date)
        {
            // The result is whole seconds since the fixed offset, cast to uint.
            return (uint)date.Subtract(offset).TotalSeconds;
        }

        /// <summary>
        /// One-second timer created at startup. It is stopped during each tick and by
        /// ThisAddIn_Quit.
        /// </summary>
        private System.Timers.Timer timer;
        /// <summary>
        /// UTC time of the last hot-folder collection.
        /// </summary>
        private DateTime archived;
        /// <summary>
        /// Each tick does two jobs. It collects the enabled hot folders that have a path once
        /// AutoCollectIntervalSeconds has passed, and it advances the sent-mail countdown in
        /// SentProfiles.
        /// </summary>
        private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The timer is stopped while the handler runs, so ticks never overlap. The finally
            // block restarts it unless the add-in has quit.
            timer.Stop();
            try
            {
                var configuration = OutlookConfiguration.GetCurrent();
                // For example, with 300 a tick collects only after more than 300 seconds since
                // archived, and with 0 almost every tick collects.
                var interval = configuration.AutoCollectIntervalSeconds;
                // An interval of -1 or less turns collection off. archived starts at MinValue, so
                // the first tick collects at once.
                if((interval > -1) && (DateTime.UtcNow.Subtract(archived).TotalSeconds > interval))
                    try
                    {
                        foreach(var hotFolder in configuration.GetEnabledHotFolders().Where(f => !string.IsNullOrWhiteSpace(f.Path)))
                        {
                            log.DebugFormat("hotFolder: {0}", hotFolder);
                            try
                            {
                                // Only Folder and Directory are handled here. Inbox is served by
                                // Application_NewMailEx.
                                switch(hotFolder.GetHotFolderType())
                                {
                                    case HotFolderType.Folder:
                                        // The path is resolved without creating folders, so a
                                        // missing folder is skipped.
                                        var folder = GetFolder(hotFolder.Path);
                                        if(folder != null)
                                        {
                                            log.InfoFormat("Archiving folder: {0}", hotFolder.Path);
                                            // visible is the inverse of AutoCollectHideProgress,
                                            // and nodialog is always true from the timer.
                                            ArchiveFolder(folder, hotFolder, !configuration.AutoCollectHideProgress, true);
                                        }
                                        break;
                                    case HotFolderType.Directory:
                                        // A directory with no .msg files at its top level is
                                        // skipped, even when its subdirectories hold some.
                                        if(!Directory.Exists(hotFolder.Path) || !Directory.EnumerateFiles(hotFolder.Path, "*.msg").Any())
                                            continue;
                                        log.InfoFormat("Archiving directory: {0}", hotFolder.Path);
                                        ArchiveDirectory(hotFolder, !configuration.AutoCollectHideProgress, true);
                                        break;
                                }
                            }
                            catch(Exception ex)
                            {
                                // A failing hot folder is logged and the remaining ones are still
                                // processed.
                                log.Error($"Archiving error (hotFolder: {hotFolder})", ex);
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        log.Error(ex);
                    }
                    finally
                    {
                        // The time is updated even after a failure, so errors cannot cause
                        // collection on every tick.
                        archived = DateTime.UtcNow;
                        log.DebugFormat("archived: {0}", archived);
                    }
                // State countdown per tick: -1 becomes 4, then 3, 2 and 1 each re-apply
                // SetArchived to the stored item. At 0 the entry is removed. Entries already at 0
                // are skipped by the filter and stay in the dictionary.
                SentProfiles.Values.Where(p => p.State != 0).ToList().ForEach(p =>
                {
                    if(p.State < 0)
                        p.State = 4;
                    else
                    {
                        var entryId = p.EntryID;
                        log.DebugFormat("entryId: {0}", entryId);
                        // Decrementing before the test gives three SetArchived attempts starting
                        // from 4. The entry is removed on the tick where the count reaches 0.
                        if(--p.State > 0)
                        {
                            // An item that cannot be found is skipped for this tick, but its
                            // countdown still advances.
                            if(GetObject(entryId) is object item)
                                try
                                {
                                    if(item is Microsoft.Office.Interop.Outlook.MailItem)
                                    {
                                        if(OutlookObject.Create(item) is OutlookObject outlookObject)
                                            try
                                            {
                                                var key = HashUtil.GetHashCode(outlookObject.EntryID);
                                                log.DebugFormat("key: {0}, outlookObject.EntryID: {1}", key, outlookObject.EntryID);
                                                // Passing the same profile re-applies its stamp date
                                                // and subject, which were computed once on the first
                                                // archive.
                                                SetArchived(outlookObject, key, p);
                                            }
                                            finally
                                            {
                                                outlookObject.Dispose();
                                            }
                                    }
                                    else if(System.Runtime.InteropServices.Marshal.IsComObject(item))
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(item);
                                }
                                catch(Exception ex)
                                {
                                    log.Error(ex);
                                }
                        }
                        else
                            SentProfiles.TryRemove(entryId, out var profile);
                    }
                });
            }
            finally
            {
                if(!quit)
                    timer.Start();
            }
        }
        #region VSTO generated code
        internal Microsoft.Office.Interop.Outlook.Application Application;
        private Microsoft.Office.Tools.CustomTaskPaneCollection CustomTaskPanes;
        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
            this.Shutdown += new System.EventHandler(ThisAddIn_Shutdown);
        }
        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        public ThisAddIn(Microsoft.Office.Tools.Outlook.Factory factory, System.IServiceProvider serviceProvider) : 
                base(factory, serviceProvider, "AddIn", "ThisAddIn")
        {
            // MinValue makes the first timer tick collect at once.
            archived = DateTime.MinValue;
            missing = Type.Missing;
            OutlookArchiver.Globals.Factory = factory;
        }
        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        protected override void Initialize()
        {
            base.Initialize();
            // Application is set here, before FinishInitialization runs startup, so the startup
            // code and the handlers it attaches can read it.
            this.Application = this.GetHostItem<Microsoft.Office.Interop.Outlook.Application>(typeof(Microsoft.Office.Interop.Outlook.Application), "Application");
            OutlookArchiver.Globals.ThisAddIn = this;
            System.Windows.Forms.Application.EnableVisualStyles();
            this.InitializeCachedData();
            this.InitializeControls();
            this.InitializeComponents();
            this.InitializeData();
        }
        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        protected override void FinishInitialization()
        {
            this.InternalStartup();
            this.OnStartup();
        }
        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        protected override void InitializeDataBindings()
        {
            this.BeginInitialization();
            this.BindToData();
            this.EndInitialization();
        }
        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeCachedData()
        {
            if ((this.DataHost == null))
            {
                return;
            }
            if (this.DataHost.IsCacheInitialized)
            {
                this.DataHost.FillCachedData(this);
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeData()
        {
        }
        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        private void BindToData()
        {
        }
        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        private void StartCaching(string MemberName)
        {
            this.DataHost.StartCaching(this, MemberName);
        }
        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        private void StopCaching(string MemberName)
        {
            this.DataHost.StopCaching(this, MemberName);
        }
        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        private bool IsCached(string MemberName)
        {
            return this.DataHost.IsCached(this, MemberName);
        }
        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        private void BeginInitialization()
        {
            this.BeginInit();
            this.CustomTaskPanes.BeginInit();
        }
        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        private void EndInitialization()
        {
            this.CustomTaskPanes.EndInit();
            this.EndInit();
        }
        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeControls()
        {
            this.CustomTaskPanes = OutlookArchiver.Globals.Factory.CreateCustomTaskPaneCollection(null, null, "CustomTaskPanes", "CustomTaskPanes", this);
        }
        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeComponents()
        {
        }
        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        private bool NeedsFill(string MemberName)
        {
            return this.DataHost.NeedsFill(this, MemberName);
        }
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        object missing;

        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        protected override void OnShutdown()
        {
            this.CustomTaskPanes.Dispose();
            base.OnShutdown();
        }
        #endregion

    }
}
