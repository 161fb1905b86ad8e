/*
 * Builds display strings for Outlook senders and recipients, extracts ids from message text, and
 * composes issue-report mails. Sender and recipient addresses come from GetAddressEntryAddress or
 * from a MAPI property read, and GetDisplayAddress joins address and name into one string.
 * Exchange address entries are resolved to their primary SMTP address only for types listed in the
 * configured AddressTypes. Each result, null included, is cached by entry id for the life of the
 * process. The address and recipient COM objects fetched here are released in finally blocks once
 * their values are read. ReportIssue gathers log, configuration and system details as attachments
 * and shows the draft to the user.
 */
using log4net;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Tools.Utilities.Util;
using log4net.Appender;
using PluginArchiverUI.Localization;
using Tools.Utilities.FileHandling;
using Outlook = Microsoft.Office.Interop.Outlook;
using OutlookArchiver.Configuration;
using Exception = System.Exception;

namespace OutlookArchiver.Util
{
    public static class OutlookUtil
    {
        static readonly ILog log = LogManager.GetLogger(typeof(OutlookUtil));

        /// <summary>
        /// Caches resolved addresses keyed by AddressEntry.ID. Null results are stored too, so an
        /// entry that failed or had no matching case is not looked up again. Nothing in this class
        /// removes entries.
        /// </summary>
        static Dictionary<string, string> addresses = new Dictionary<string, string>();
        /// <summary>
        /// Produces "address (name)", "(name)" when the address is blank, or "" when both are
        /// blank.
        /// </summary>
        public static string GetDisplayAddress(string address, string name)
        {
            return string.IsNullOrWhiteSpace(address)
                ? string.IsNullOrWhiteSpace(name) ? "" : $"({name})"
                : address + (string.IsNullOrWhiteSpace(name) ? "" : $" ({name})"); 
        }
        /// <summary>
        /// Returns null in four cases: a null entry, a blank AddressTypes, an entry type that is
        /// not listed, or a listed type other than "EX", which is the only type with a case below.
        /// </summary>
        private static string GetAddressEntryAddress(AddressEntry addressEntry)
        {
            string address = null;
            if (addressEntry != null)
            {
                // A blank AddressTypes turns resolution off. This check runs before the cache
                // lookup, so nothing is stored in that case.
                if (string.IsNullOrWhiteSpace(OutlookConfiguration.Current.AddressTypes))
                    return address;
                if (addresses.TryGetValue(addressEntry.ID, out address))
                    return address;
                try
                {
                    // AddressTypes is a pipe-separated list, and padding both sides with pipes
                    // makes the test match whole entries. With "EX|SMTP" the text searched is
                    // "|EX|SMTP|", so "|EX|" matches while a type "X" would not.
                    if (("|" + OutlookConfiguration.Current.AddressTypes + "|").Contains("|" + addressEntry.Type + "|"))
                    {
                        switch (addressEntry.Type)
                        {
                            case "EX":
                                log.Debug($"addressEntry.AddressEntryUserType: {addressEntry.AddressEntryUserType}");
                                switch (addressEntry.AddressEntryUserType)
                                {
                                    // Local and remote Exchange users both resolve through
                                    // GetExchangeUser. Distribution lists use
                                    // GetExchangeDistributionList instead.
                                    case OlAddressEntryUserType.olExchangeUserAddressEntry:
                                        {
                                            ExchangeUser exchangeUser = addressEntry.GetExchangeUser();
                                            try
                                            {
                                                address = exchangeUser.PrimarySmtpAddress;
                                            }
                                            finally
                                            {
                                                // The wrapper is released in finally, so it is freed
                                                // even when reading the address throws.
                                                if (Marshal.IsComObject(exchangeUser))
                                                    Marshal.ReleaseComObject(exchangeUser);
                                            }
                                        }
                                        break;
                                    case OlAddressEntryUserType.olExchangeDistributionListAddressEntry:
                                        {
                                            ExchangeDistributionList exchangeDistributionList = addressEntry.GetExchangeDistributionList();
                                            try
                                            {
                                                address = exchangeDistributionList.PrimarySmtpAddress;
                                            }
                                            finally
                                            {
                                                if (Marshal.IsComObject(exchangeDistributionList))
                                                    Marshal.ReleaseComObject(exchangeDistributionList);
                                            }
                                        }
                                        break;
                                    case OlAddressEntryUserType.olExchangeRemoteUserAddressEntry:
                                        {
                                            ExchangeUser exchangeUser = addressEntry.GetExchangeUser();
                                            try
                                            {
                                                address = exchangeUser.PrimarySmtpAddress;
                                            }
                                            finally
                                            {
                                                if (Marshal.IsComObject(exchangeUser))
                                                    Marshal.ReleaseComObject(exchangeUser);
                                            }
                                        }
                                        break;
                                    default:
                                        {
                                            // Other Exchange entry kinds read the address from a
                                            // MAPI property through the PropertyAccessor.
                                            PropertyAccessor propertyAccessor = addressEntry.PropertyAccessor;
                                            try
                                            {
                                                address = propertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x39FE001E");
                                            }
                                            finally
                                            {
                                                if (Marshal.IsComObject(propertyAccessor))
                                                    Marshal.ReleaseComObject(propertyAccessor);
                                            }
                                        }
                                        break;
                                }
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed lookup is logged and leaves address null, and that null is then
                    // cached like any other result.
                    log.Error("Error resolving address", ex);
                }
                // Add cannot collide with an existing key, because TryGetValue above has already
                // returned for ids in the cache.
                addresses.Add(addressEntry.ID, address);
            }
            return address;
        }
        public static string GetSender(MailItem item)
        {
            // The Sender entry is fetched once so that the finally block can release it after use.
            AddressEntry addressEntry = item.Sender;
            try
            {
                // A resolved SMTP address takes precedence. When resolution gives null, the raw
                // SenderEmailAddress is used instead, and the sender name is appended in
                // parentheses.
                return GetDisplayAddress(GetAddressEntryAddress(addressEntry) ?? item.SenderEmailAddress, item.SenderName);
            }
            finally
            {
                if (addressEntry != null && Marshal.IsComObject(addressEntry))
                    Marshal.ReleaseComObject(addressEntry);
            }
        }
        public static string GetSender(MeetingItem item)
        {
            // Meeting and post items skip address resolution and use the raw sender address.
            return GetDisplayAddress(item.SenderEmailAddress, item.SenderName);
        }
        public static string GetSender(PostItem item) 
        {
            return GetDisplayAddress(item.SenderEmailAddress, item.SenderName);
        }
        private static string GetRecipientAddress(Outlook.Recipient recipient)
        {
            // Reads the same MAPI property as the Exchange fallback above. A failure is logged and
            // null is returned, and the accessor is released in finally either way, so
            // GetRecipient then produces "(name)".
            PropertyAccessor propertyAccessor = recipient.PropertyAccessor;
            try
            {
                return propertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x39FE001E");
            }
            catch (Exception ex)
            {
                log.Error("Error retrieving recipient address", ex);
            }
            finally
            {
                if (Marshal.IsComObject(propertyAccessor))
                    Marshal.ReleaseComObject(propertyAccessor);
            }
            return null;
        }
        private static string GetRecipient(Outlook.Recipient recipient)
        {
            return GetDisplayAddress(GetRecipientAddress(recipient), recipient.Name);
        }
        /// <summary>
        /// Keeps only recipients whose Type equals the selector, for example only CC, and joins
        /// them with single spaces. A null collection or no match gives an empty string.
        /// </summary>
        public static string GetRecipients(Outlook.Recipients recipients, OlRecipientSelectors type)
        {
            if (recipients != null)
            {
                StringBuilder builder = new StringBuilder();
                foreach (Outlook.Recipient recipient in recipients)
                    try
                    {
                        if (recipient.Type == (int)type)
                            builder.Append(' ').Append(GetRecipient(recipient));
                    }
                    finally
                    {
                        // Every recipient is released, including those that the Type check
                        // filtered out.
                        if (Marshal.IsComObject(recipient))
                            Marshal.ReleaseComObject(recipient);
                    }
                // Each entry is appended after a leading space, so skipping the first character
                // removes that space: " a (A) b (B)" becomes "a (A) b (B)".
                if (builder.Length > 0)
                    return builder.ToString(1, builder.Length - 1);
            }
            return "";
        }
        /// <summary>
        /// Treats type as a template. Regex metacharacters are escaped so the text matches
        /// literally and case-insensitively. The escaped {0}, {1} and {2} then become named groups:
        /// the top id (one or more word characters), an optional profile id and optional digits.
        /// With the template "TOP:{0}/{1}/{2}", the body "top:abc/p1/3" yields "abc", profileId
        /// "p1" and archivingOptions 3.
        /// </summary>
        public static string GetTopId(string type, string body, out string profileId, out int? archivingOptions)
        {
            profileId = null;
            archivingOptions = null;
            // A blank template or body returns null and leaves both outputs null.
            if (string.IsNullOrWhiteSpace(type) || string.IsNullOrWhiteSpace(body))
                return null;
            Match match = Regex.Match(body, string.Concat(type.Select(c => (".$^{[(|)]}*+?\\".Contains(c) ? "\\" : "") + c)).Replace("\\{0\\}", @"(?<topid>\w+)").Replace("\\{1\\}", @"(?<profileid>\w*)?").Replace("\\{2\\}", @"(?<archivingoptions>\d*)?"), RegexOptions.IgnoreCase);
            if (match.Success)
            {
                // On a match with no profile part, the id is an empty string rather than null.
                // Null means there was no match.
                profileId = match.Groups["profileid"].Value;
                string archivingOptionsText = match.Groups["archivingoptions"].Value;
                // The options value stays null when no digits follow. A digit run beyond the int
                // range makes int.Parse throw.
                if (!string.IsNullOrWhiteSpace(archivingOptionsText))
                    archivingOptions = int.Parse(archivingOptionsText);
                return match.Groups["topid"].Value;
            }
            return null;
        }
        /// <summary>
        /// Opens a draft report mail whose recipients come from app settings. Each attachment step
        /// has its own try, so one failing file does not stop the others. Their exceptions are
        /// collected and appended to the body, and the first one is shown to the user before the
        /// draft opens.
        /// </summary>
        public static void ReportIssue(Exception exception = null)
        {
            try
            {
                _MailItem mailItem = (_MailItem)Globals.ThisAddIn.Application.Application.CreateItem(OlItemType.olMailItem);
                mailItem.To = PluginArchiver.Configuration.Configuration.AppSettings["issueReportRecipientTo"];
                mailItem.CC = PluginArchiver.Configuration.Configuration.AppSettings["issueReportRecipientCc"];
                mailItem.BCC = PluginArchiver.Configuration.Configuration.AppSettings["issueReportRecipientBcc"];
                // The subject's third argument is the COM error code as unsigned hex, so ErrorCode
                // -1 gives "FFFFFFFF". For any other exception, or none, it is empty. Error
                // reports and plain issue reports use different subject resources.
                mailItem.Subject = Resources.Get(exception != null ? "OUTLOOK_ARCHIVER_REPORT_ERROR_SUBJECT" : "OUTLOOK_ARCHIVER_REPORT_ISSUE_SUBJECT", Tools.Utilities.Util.SysInfoUtil.SysInfoArgs[0], Tools.Utilities.Util.SysInfoUtil.AppInfoProperties[Tools.Utilities.Util.SysInfoUtil.Version], exception is COMException ? ((uint)((COMException)exception).ErrorCode).ToString("X") : "");
                mailItem.Body = Resources.Get("OUTLOOK_ARCHIVER_REPORT_ISSUE_BODY");
                Attachments attachments = mailItem.Attachments;
                List<Exception> exceptions = new List<Exception>();
                try
                {
                    try
                    {
                        // The first file appender's log file is attached from where it is, without
                        // making a copy.
                        FileAppender fileAppender = log4net.LogManager.GetRepository().GetAppenders().OfType<FileAppender>().FirstOrDefault();
                        if (fileAppender != null)
                            attachments.Add(fileAppender.File, Type.Missing, Type.Missing, Type.Missing);
                    }
                    catch (Exception ex)
                    {
                        log.Error("Error attaching log file", ex);
                        exceptions.Add(ex);
                    }
                    // Copies go into a fresh temp folder named by IdUtil.GetId. Attachments.Add
                    // with the default type stores the file content in the item, so deleting the
                    // folder before the draft is shown keeps the attachments.
                    string path = $"{Path.GetTempPath().GetChildPath(IdUtil.GetId())}";
                    log.Debug($"path: {path}");
                    Directory.CreateDirectory(path);
                    try
                    {
                        try
                        {
                            // The config file sits beside the calling assembly. The path returned
                            // by FileHandler.TryAdd for the copy is the one attached.
                            string configPath = new Uri(Assembly.GetCallingAssembly().CodeBase).LocalPath + ".config";
                            log.Debug($"configPath: {configPath}");
                            configPath = FileHandler.TryAdd(configPath, path.GetChildPath($"{configPath.GetFile(".txt")}"), AddType.Copy);
                            log.Debug($"configPath: {configPath}");
                            attachments.Add(configPath, Type.Missing, Type.Missing, Type.Missing);
                        }
                        catch (Exception ex)
                        {
                            log.Error("Error attaching OutlookArchive.dll.config file", ex);
                            exceptions.Add(ex);
                        }
                        try
                        {
                            string configurationPath = PluginArchiver.Configuration.Configuration.configurationPath;
                            log.Debug($"configurationPath: {configurationPath}");
                            configurationPath = FileHandler.TryAdd(configurationPath, path.GetChildPath($"{configurationPath.GetFile(".txt")}"), AddType.Copy);
                            log.Debug($"configurationPath: {configurationPath}");
                            attachments.Add(configurationPath, Type.Missing, Type.Missing, Type.Missing);
                        }
                        catch (Exception ex)
                        {
                            log.Error("Error attaching .config file", ex);
                            exceptions.Add(ex);
                        }
                        try
                        {
                            // The text holds the exception, if there is one, followed by a blank
                            // line. Then comes one line per system and app property: the key is
                            // cut to its last underscore segment, then a tab and the value, so
                            // "OS_Name" becomes "Name".
                            string sysInfo = $"{(!Equals(exception, null) ? exception + "\r\n\r\n" : "")}{string.Join("\r\n", Tools.Utilities.Util.SysInfoUtil.SysInfoProperties.Concat(Tools.Utilities.Util.SysInfoUtil.AppInfoProperties).Select(k => $"{k.Key.Split('_').Last()}\t{k.Value}"))}";
                            log.Debug($"sysInfo: {sysInfo}");
                            string sysInfoPath = $"{path.GetChildPath("SysInfo.txt")}";
                            log.Debug($"sysInfoPath: {sysInfoPath}");
                            $"{sysInfoPath}".TryWriteAllText(sysInfo);
                            attachments.Add(sysInfoPath, Type.Missing, Type.Missing, Type.Missing);
                        }
                        catch (Exception ex)
                        {
                            log.Error("Error attaching SysInfo", ex);
                            exceptions.Add(ex);
                        }
                        // User settings are attached only when their file exists.
                        if (System.IO.File.Exists(PluginArchiver.Configuration.Configuration.userSettingsPath))
                        {
                            try
                            {
                                _ = PluginArchiver.Configuration.Configuration.UserSettings; 
                                string userSettingsPath = PluginArchiver.Configuration.Configuration.userSettingsPath;
                                log.Debug($"userSettingsPath: {userSettingsPath}");
                                userSettingsPath = FileHandler.TryAdd(userSettingsPath, path.GetChildPath($"{userSettingsPath.GetFile(".txt")}"), AddType.Copy);
                                log.Debug($"userSettingsPath: {userSettingsPath}");
                                attachments.Add(userSettingsPath, Type.Missing, Type.Missing, Type.Missing);
                            }
                            catch (Exception ex)
                            {
                                log.Error("Error attaching .config file", ex);
                                exceptions.Add(ex);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex);
                        exceptions.Add(ex);
                    }
                    finally
                    {
                        // The temp folder is deleted whether or not the copies succeeded.
                        FileUtil.Delete(path, true, true);
                    }
                }
                catch (Exception ex)
                {
                    log.Error(ex);
                    exceptions.Add(ex);
                }
                finally
                {
                    // Collected errors are appended to the body between dashed separators. The
                    // draft is then shown modally, and only afterwards are the attachment and mail
                    // wrappers released.
                    if (exceptions.Count > 0)
                    {
                        mailItem.Body += "\r\n\r\n----------------------------------------\r\n\r\n" + string.Join($"\r\n\r\n----------------------------------------\r\n\r\n", exceptions);
                        PluginArchiverUI.Util.DisplayError(exceptions[0], MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                    mailItem.Display(true);
                    if (Marshal.IsComObject(attachments))
                        Marshal.ReleaseComObject(attachments);
                    if (Marshal.IsComObject(mailItem))
                        Marshal.ReleaseComObject(mailItem);
                }
            }
            catch (Exception ex)
            {
                // Failures outside the per-attachment handlers, such as creating the mail or
                // showing it, are logged and shown here.
                log.Error(ex);
                PluginArchiverUI.Util.DisplayError(ex, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }
        /// <summary>
        /// Runs ReportIssue with the same exception only when
        /// PluginArchiverUI.Util.DisplayReportError returns true.
        /// </summary>
        public static void DisplayReportError(Exception exception)
        {
            if (PluginArchiverUI.Util.DisplayReportError(exception))
                ReportIssue(exception);
        }
    }
}
