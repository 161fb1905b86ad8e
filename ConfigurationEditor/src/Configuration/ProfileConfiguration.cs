/*
 * Gives the profile list editor its per-field controls, its add dialog and its add, copy and
 * remove hooks for archiving profiles. The profile class is chosen once from the editor's
 * ConfigType through typeDict. GetSetting and OnAdd branch on that class. Adding runs
 * GetAddSettings, whose Id field is checked case-insensitively against the shared profiles list,
 * and then OnAdd fills in defaults. Removing a profile first clears references to its Id in the
 * folders tab, and for Outlook in the General tab's archive-on-send default, and then drops it
 * from the list.
 */
using MvvmValidation;
using Configuration;
using System;
using System.Collections;
using System.Collections.Generic;
using Archive.Data;
using ConfigurationEditor.ViewModels;
using ConfigurationEditor.ViewModels.Controls;
using PluginArchiver.Configuration;
using System.Linq;
using System.Reflection;
using Distributor = PdfDistributor.Configuration;
using Outlook = OutlookArchiver.Configuration;

namespace ConfigurationEditor.Configuration {
    public class ProfileConfiguration : ListItemConfiguration {
        /// <summary>
        /// Maps the editor's ConfigType to the profile class it edits; excel and word share
        /// SyncProfile. A ConfigType not listed here makes the constructor throw
        /// KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<string, Type> typeDict = new Dictionary<string, Type>
        {
            { "excel", typeof(SyncProfile) },
            { "outlook", typeof(Outlook.OutlookProfile) },
            { "word", typeof(SyncProfile) },
            { "distributor", typeof(Distributor.DistributorProfile) },
        };
        /// <summary>
        /// The live profile collection shown by the editor; it is read by the duplicate-Id check
        /// and shrunk by OnRemove.
        /// </summary>
        private IList profiles;

        public ProfileConfiguration(ViewModels.ConfigurationEditorViewModel configEditor, IList profiles, string[] settingOrder = null) : base(configEditor, typeDict[configEditor.ConfigType], settingOrder) 
        {
            this.profiles = profiles;
        }

        protected override SettingViewModel GetSetting(string key, object obj, PropertyInfo property) {
            switch (key) {
                case "Id":
                    return TextControlViewModel.Create(key, obj, property, true);
                case "DestinationPath":
                case "CachePath":
                case "ResourcePath":
                    return FolderDialogControlViewModel.Create(key, obj, property);
                case "ArchivingOptions":
                    // Outlook profiles pass no name list, while SyncProfile limits the choices to
                    // the Copy and Move names. Any other profile class breaks out and falls
                    // through to the base control.
                    if (type == typeof(Outlook.OutlookProfile)) {
                        return DropdownControlViewModel.Create(key, obj, typeof(Outlook.OutlookProfile).GetProperty(key), typeof(Outlook.ArchivingOptions), null, false);
                    } else if (type == typeof(SyncProfile)) {
                        List<string> namesArchivingOptions = new List<string>()
                        {
                            PluginArchiver.Configuration.ArchivingOptions.Copy.ToString(),
                            PluginArchiver.Configuration.ArchivingOptions.Move.ToString()
                        };
                        return DropdownControlViewModel.Create(key, obj, typeof(SyncProfile).GetProperty(key), typeof(PluginArchiver.Configuration.ArchivingOptions), namesArchivingOptions, false);
                    }
                    break;
                case "ArchiveType":
                    // Only Outlook profiles get an ArchiveType dropdown; SyncProfile returns null
                    // for it, and other classes fall through to the base control.
                    if (type == typeof(Outlook.OutlookProfile)) {
                        return DropdownControlViewModel.Create(key, obj, typeof(Outlook.OutlookProfile).GetProperty(key), typeof(Outlook.ArchiveType), null, false);
                    }else if(type == typeof(SyncProfile))
                    {
                        return null;
                    }
                    break;
                case "ReArchiveType":
                    // The enum names are read again each time the dropdown asks for its list.
                    return DropdownControlViewModel.Create(key, obj, property, () => typeof(PluginArchiver.Configuration.ReArchiveType).GetEnumNames().ToList());
                case "Properties":
                    // A nested list editor for the profile's custom properties, bound to this
                    // profile so its duplicate-Id check sees only this profile's properties.
                    return ListControlViewModel.Create(key, obj, property, new PropertyConfiguration(configEditor, (PluginArchiver.Configuration.Profile)obj));
                // These keys return null instead of a control.
                case "DxObject":
                    return null;
                case "EntryID":
                case "Subject":
                case "ArchiveDate":
                case "State":
                    return null;
            }

            return base.GetSetting(key, obj, property);
        }

        public override string GetId(object obj)
        {
            return ((PluginArchiver.Configuration.Profile)obj).GetId();
        }

        private RuleResult AssertValidId(object obj)
        {
            return Util.Assert(() =>
            {
                // Compares the candidate Id with every profile's Id, ignoring case, so "Invoices"
                // clashes with an existing "INVOICES". Util.Assert turns the thrown message, or
                // any other exception raised here, into an invalid result.
                if (profiles.Cast<PluginArchiver.Configuration.Profile>().Any((p) => GetId(p).Equals(GetId(obj), StringComparison.OrdinalIgnoreCase)))
                {
                    throw new Exception(Localization.Resources.Get("ID_EXISTS_MESSAGE"));
                }
            });
        }

        public override SettingsViewModel GetAddSettings(object obj) {
            // The add dialog asks only for Id, Caption and DestinationPath, and only the Id
            // control carries the duplicate check; the other defaults come from OnAdd.
            List<SettingViewModel> settings = new List<SettingViewModel>()
            {
                TextControlViewModel.Create("Id", obj, PropertyDict["Id"], false, false, true, () => AssertValidId(obj)),
                GetSetting("Caption", obj, PropertyDict["Caption"]),
                FolderDialogControlViewModel.Create("DestinationPath", obj, PropertyDict["DestinationPath"]),
            };

            return new SettingsViewModel(SettingsViewModel.AddProfile, () => settings);
        }

        /// <summary>
        /// Each InitProfile overload is picked at compile time from the cast in OnAdd, so each call
        /// sets only the defaults of that class level.
        /// </summary>
        private static void InitProfile(PluginArchiver.Configuration.Profile profile)
        {
            profile.Enabled = true;
        }

        private static void InitProfile(OfficeProfile profile)
        {
            profile.ArchiveOriginal = true;
            profile.ReArchiveType = PluginArchiver.Configuration.ReArchiveType.Replace.ToString();
            profile.SetArchived = true;
        }

        private static void InitProfile(Outlook.OutlookProfile profile)
        {
            profile.ArchivingOptions = (int)PluginArchiver.Configuration.ArchivingOptions.Both;
            profile.SubjectType = "(Archived On {0})";
            // A regular expression; it matches attachment names such as ATT00001.HTM.
            profile.ExcludeFilter = @"ATT\d{5}\.(HTM|TXT)";
            profile.SizeThresholds = "8192:BMP:GIF:JPEG:JPG:PNG|10:*";
        }

        private static void InitProfile(SyncProfile profile) {
            profile.ArchivingOptions = (int)PluginArchiver.Configuration.ArchivingOptions.Copy;
            profile.TitlePropertyId = Archive.Data.Properties.conversationTopic;
            profile.SubjectPropertyId = Archive.Data.Properties.subject;
        }

        public override void OnAdd(object obj)
        {
            // Every profile is enabled. Outlook and Sync profiles then get the shared
            // OfficeProfile defaults followed by their own, while DistributorProfile keeps only
            // Enabled.
            InitProfile((PluginArchiver.Configuration.Profile)obj);

            if (type == typeof(Outlook.OutlookProfile))
            {
                InitProfile((OfficeProfile)obj);
                InitProfile((Outlook.OutlookProfile)obj);
            }
            else if(type == typeof(SyncProfile))
            {
                InitProfile((OfficeProfile)obj);
                InitProfile((SyncProfile)obj);
            }
        }

        public override void OnCopy(object obj)
        {
            // A copy has its Id and Caption cleared, so both must be entered again. Default is
            // reset, so the copy never inherits default status and stays removable.
            PluginArchiver.Configuration.Profile profile = (PluginArchiver.Configuration.Profile)obj;
            profile.Id = null;
            profile.Caption = null;
            profile.Default = false;
        }

        public override bool CanRemove(object obj)
        {
            // The default profile cannot be removed.
            return !((PluginArchiver.Configuration.Profile)obj).Default;
        }

        private static void Clear(IList<SettingViewModel> settings, string key, string id)
        {
            // Because the predicate always returns true, FirstOrDefault stops at the first setting
            // with this key, so only that one is checked. Its value is nulled only when it equals
            // id, so a folder pointing at profile "A" is blanked when "A" is removed.
            settings.OfType<SettingViewModel<string>>().Where(s => s.Key == key).FirstOrDefault(s => {
                if (s.Value == id)
                {
                    s.Value = null;
                }
                return true;
            });
        }

        public override void OnRemove(object obj)
        {
            //Remove from folders
            SettingsViewModel folders = configEditor.Tabs.FirstOrDefault(t => t.Title == SettingsViewModel.Folders);
            if (folders != null)
            {
                string id = GetId(obj);

                // The folders tab's first setting is taken as the folder list control. In each
                // folder row, ProfileId is cleared if it names the removed profile.
                foreach (ListItemViewModel folder in ((ListControlViewModel)folders.Settings[0]).Items)
                {
                    Clear(folder.Settings, "ProfileId", id);
                }

                if (type == typeof(Outlook.OutlookProfile))
                {
                    // Remove from archive on send
                    SettingsViewModel general = configEditor.Tabs.First(t => t.Title == SettingsViewModel.General);
                    Clear(general.Settings, "ArchiveOnSendDefaultProfileId", id);
                }
            }

            // The profile leaves the list even when there is no folders tab.
            profiles.Remove(obj);
        }
    }
}
