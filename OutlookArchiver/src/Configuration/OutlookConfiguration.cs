/*
 * Describes the add-in settings, serialized as XML under a "configuration" root: archiving
 * profiles, hot folders, auto-collect and archive-on-send options. The lookup methods layer
 * filters on one another. Enabled profiles are a subset of all profiles, and enabled editable
 * profiles are a subset of enabled ones. Hot-folder matching picks the most specific enabled entry
 * for a path. Create builds the built-in defaults and is handed to the base GetCurrent as its
 * factory, and Current returns the cached instance or loads one. Initialize passes its arguments
 * on to each profile only after the base initialization succeeds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Office.Interop.Outlook;
using PluginArchiver.Configuration;
using System.Linq;
using Configuration;

namespace OutlookArchiver.Configuration
{
    [XmlRoot("configuration")]
    public class OutlookConfiguration : OfficeConfiguration<OutlookConfiguration>
    {
        public List<OutlookProfile> Profiles { get; set; }
        public string AddressTypes { get; set; }
        public int AutoCollectIntervalSeconds { get; set; }
        public bool AutoCollectHideProgress { get; set; }
        public List<HotFolder> HotFolders { get; set; }
        public int ArchiveOnSendType { get; set; }
        public int ArchiveOnSendIdType { get; set; }
        public string ArchiveOnSendFolderFilter { get; set; }
        public string ArchiveOnSendDefaultProfileId { get; set; }
        public string TrackingType { get; set; }

        /// <summary>
        /// A blank id selects the first profile flagged Default. Any other id needs an exact,
        /// case-sensitive match. Both paths return null when nothing fits.
        /// </summary>
        public OutlookProfile GetProfile(string id = null)
        {
            if (!string.IsNullOrWhiteSpace(id))
                return Profiles.FirstOrDefault(p => p.Id == id);
            else
                return Profiles.FirstOrDefault(p => p.Default);
        }

        public IEnumerable<OutlookProfile> GetProfiles(Func<OutlookProfile, bool> filter = null)
        {
            // A null filter accepts every profile. The result is lazy, so the filter runs only
            // when the sequence is enumerated.
            return Profiles.Where(p => filter?.Invoke(p) ?? true);
        }

        public IEnumerable<OutlookProfile> GetEnabledProfiles(Func<OutlookProfile, bool> filter = null)
        {
            // Each layer ANDs its own test with the caller's filter. For example,
            // GetEnabledEditableProfiles(f) yields profiles where Enabled is true, IsReadOnly is
            // false and f returns true.
            return GetProfiles(p => p.Enabled && (filter?.Invoke(p) ?? true));
        }

        public IEnumerable<OutlookProfile> GetEnabledEditableProfiles(Func<OutlookProfile, bool> filter = null)
        {
            return GetEnabledProfiles(p => !p.IsReadOnly && (filter?.Invoke(p) ?? true));
        }
        
        /// <summary>
        /// Unlike GetProfile, this never falls back to another profile. If the default profile is
        /// disabled, a blank id returns null.
        /// </summary>
        public OutlookProfile GetEnabledProfile(string id)
        {
            if (!string.IsNullOrWhiteSpace(id))
                return GetEnabledProfiles().FirstOrDefault(p => p.Id == id);
            else
                return GetEnabledProfiles().FirstOrDefault(p => p.Default);
        }

        public IEnumerable<HotFolder> GetEnabledHotFolders()
        {
            return HotFolders.Where(f => f.Enabled);
        }

        public HotFolder GetEnabledHotFolder(string path)
        {
            // The literal is two backslash characters. A path such as \\store\folder is reduced to
            // store\folder so it can be compared with configured paths written without that
            // prefix.
            if (path.StartsWith("\\\\"))
                path = path.Substring(2);
            // Entries with a blank Path, such as the Inbox sample, never match. Sorting by
            // descending Path length makes the longest, most specific entry win. For example, with
            // recursive entries A and A\B, the path A\B\C resolves to A\B. A recursive entry
            // matches whatever PathUtil.IsChildPath accepts. A non-recursive entry matches only
            // when GetRelativePath returns an empty string for the pair.
            return GetEnabledHotFolders().Where(f => !string.IsNullOrWhiteSpace(f.Path)).OrderByDescending(f => f.Path.Length).FirstOrDefault(f => f.Recursive ? Tools.Utilities.Util.PathUtil.IsChildPath(path, f.Path) : Tools.Utilities.Util.PathUtil.GetRelativePath(path, f.Path) == "");
        }

        public override bool Initialize(params object[] args)
        {
            // When the base returns false, the profiles are left uninitialized and false is
            // propagated.
            if (base.Initialize(args))
            {
                Profiles.ForEach(p => p.Initialize(args));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Supplies the default configuration to the base GetCurrent through the GetCurrent
        /// overload below.
        /// </summary>
        private static OutlookConfiguration Create()
        {
            OutlookConfiguration configuration = new OutlookConfiguration();

            configuration.Profiles = new List<OutlookProfile>()
            {
                new OutlookProfile()
                {
                    // Only this profile has Default set, so GetProfile with no id returns it.
                    Id = "Default",
                    Caption = "Behandeld",
                    DestinationPath = PluginArchiver.Configuration.Configuration.destinationPath,
                    ArchiveOriginal = true,
                    ArchiveType = (int)ArchiveType.Archive,
                    ReArchiveType = ReArchiveType.Create.ToString(),
                    SetArchived = true,
                    ArchivingOptions = (int)ArchivingOptions.BODY_AND_ATTACHMENTS,
                    Default = true,
                    Enabled = true,
                    Properties = new List<Property>()
                    {
                        new Property("Bron", "Email {3}"),
                        new Property("Status", "Behandeld")
                    },
                    AdvancedOptions = "_DISABLED_OlSaveAsType:olMSG",
                    SubjectType = "(Gearchiveerd op {0})",
                    ExcludeFilter = @"ATT\d{5}\.(HTM|TXT)",
                    SizeThresholds = "8192:BMP:GIF:JPEG:JPG:PNG|10:*"
                },
                new OutlookProfile()
                {
                    Id = "Onbehandeld",
                    DestinationPath = PluginArchiver.Configuration.Configuration.destinationPath,
                    ArchiveOriginal = true,
                    ArchiveType = (int)ArchiveType.Archive,
                    ReArchiveType = ReArchiveType.Create.ToString(),
                    SetArchived = true,
                    ArchivingOptions = (int)ArchivingOptions.BODY_AND_ATTACHMENTS,
                    Default = false,
                    Enabled = true,
                    Properties = new List<Property>()
                    {
                        new Property("Bron", "Email {3}")
                    },
                    AdvancedOptions = "_DISABLED_OlSaveAsType:olMSG",
                    SubjectType = "(Gearchiveerd op {0})",
                    ExcludeFilter = @"ATT\d{5}\.(HTM|TXT)",
                    SizeThresholds = "8192:BMP:GIF:JPEG:JPG:PNG|10:*"
                }
            };
            configuration.AddressTypes = "EX";
            configuration.AutoCollectIntervalSeconds = -1;
            configuration.AutoCollectHideProgress = false;
            // All three sample entries are disabled, so GetEnabledHotFolders yields nothing with
            // these defaults.
            configuration.HotFolders = new List<HotFolder>()
            {
                new HotFolder() { Type = HotFolderType.Inbox.ToString(), Recursive = true, Enabled = false },
                new HotFolder() { Type = HotFolderType.Folder.ToString(), Path = @"user@mailbox.example\ANN-ARCHIVE", BackupPath = @"user@mailbox.example\ANN-ARCHIVE (archived)", Recursive = true, Enabled = false },
                new HotFolder() { Type = HotFolderType.Directory.ToString(), Path = @"C:\Outlook", Recursive = true, Enabled = false }
            };
            configuration.ArchiveOnSendType = 12;                              
            configuration.ArchiveOnSendIdType = (int)ArchiveIdType.ConversationIndex;
            // The negative lookahead is checked before every character. The pattern therefore
            // matches only text that does not contain "Cipher Strength" anywhere.
            configuration.ArchiveOnSendFolderFilter = @"^((?!Cipher Strength).)*$";
            configuration.TrackingType = "";
            configuration.ConfigEditor = PluginArchiver.Configuration.Configuration.defaultConfigEditor;
            configuration.LogLevel = "DEBUG";
            return configuration;
        }

        /// <summary>
        /// When nothing is cached, the configuration is loaded with both refresh and initialize set
        /// to true.
        /// </summary>
        public static OutlookConfiguration Current { get { return current ?? OutlookConfiguration.GetCurrent(true, true); } }

        public static OutlookConfiguration GetCurrent(bool refresh = true, bool initialize = true)
        {
            // Create is passed as the factory the base class uses to build a configuration.
            return GetCurrent(refresh, initialize, Create);
        }
        
    }
}
