/*
 * Builds the setting controls for the top-level configuration class picked by the editor's
 * ConfigType, and moves list-valued properties onto separate editor tabs. The constructor looks
 * the class up in typeDict. GetSettings walks the base PropertyDict in settingOrder order and maps
 * each property to a control: a dropdown for known keys, otherwise the base control. Profile and
 * folder lists instead add a Profiles or Folders tab to configEditor.Tabs, and null results are
 * filtered out.
 */
using ConfigurationEditor.Localization;
using ConfigurationEditor.ViewModels;
using ConfigurationEditor.ViewModels.Controls;
using log4net.Core;
using OutlookArchiver.Configuration;
using PdfDistributor.Configuration;
using PluginArchiver.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ConfigurationEditor.Configuration {
    public class GeneralConfiguration : Configuration {
        /// <summary>
        /// Choices for LogLevel: an empty entry first, then the log4net level names Error, Info and
        /// Debug.
        /// </summary>
        private static readonly List<string> logLevels = new List<string> {
            "",
            Level.Error.Name,
            Level.Info.Name,
            Level.Debug.Name,
        };
        /// <summary>
        /// Fixed string choices for AutoCollectIntervalSeconds; apart from -1 they run from 15 to
        /// 3600.
        /// </summary>
        private static readonly List<string> autoCollectIntervalSeconds = new List<string> {
            "-1",
            "15",
            "30",
            "45",
            "60",
            "120",
            "180",
            "300",
            "600",
            "1800",
            "3600",
        };
        /// <summary>
        /// Maps the editor's ConfigType to the configuration class being edited; excel and word
        /// share SyncConfiguration.
        /// </summary>
        public static readonly Dictionary<string, Type> typeDict = new Dictionary<string, Type> {
            { "excel", typeof(SyncConfiguration) },
            { "outlook", typeof(OutlookConfiguration) },
            { "word", typeof(SyncConfiguration) },
            { "distributor", typeof(DistributorConfiguration) },
        };
        /// <summary>
        /// The typeDict indexer throws KeyNotFoundException for a ConfigType that is not one of the
        /// four keys.
        /// </summary>
        public GeneralConfiguration(ConfigurationEditorViewModel configEditor) : base(configEditor, typeDict[configEditor.ConfigType]) {
        }
        public override IList<SettingViewModel> GetSettings(object obj) {
            // A key listed in settingOrder keeps its index (index 2 gives 101 % 99 = 2), while an
            // unlisted key gets -1 from IndexOf and maps to 98, so it follows the listed ones.
            // OrderBy is stable, so unlisted keys keep PropertyDict order, and the Select body
            // runs lazily while ToList enumerates.
            return PropertyDict.OrderBy(k => (Array.IndexOf(settingOrder, k.Key) + 99) % 99)
                .Select(k => {
                    var key = k.Key;
                    // A generic property is an item list; it never becomes a control on this page,
                    // and the branch below only adds a tab for it before returning null.
                    var property = k.Value; if (property.PropertyType.IsGenericType) {
                        Type listType = property.PropertyType.GetGenericArguments()[0]; if (listType == typeof(OutlookProfile)) {
                            // The title check adds each tab once, so repeated calls do not
                            // duplicate the Profiles tab.
                            if (!configEditor.Tabs.Any(t => t.Title == SettingsViewModel.Profiles)) {
                                // A null Profiles list is replaced with an empty one, so
                                // ProfileConfiguration gets a list it can add to that stays on the
                                // configuration; the split string gives the order of the profile
                                // settings.
                                var configuration = ((OutlookConfiguration)configEditor.Configuration); configuration.Profiles = configuration.Profiles ?? new List<OutlookProfile>(); var listControl = ListControlViewModel
                                  .Create(key, obj, property, new ProfileConfiguration(configEditor, configuration.Profiles, "Id|Caption|DestinationPath|SubjectType|ArchiveOriginal|ReArchive|SetArchived|ArchivingOptions|Default|Enabled".Split('|')));
                                configEditor.Tabs.Add(new SettingsViewModel(SettingsViewModel.Profiles, () => new List<SettingViewModel> { listControl }));
                            }
                        } else if (listType == typeof(SyncProfile)) {
                            if (!configEditor.Tabs.Any(t => t.Title == SettingsViewModel.Profiles)) {
                                var configuration = ((SyncConfiguration)configEditor.Configuration); configuration.Profiles = configuration.Profiles ?? new List<SyncProfile>(); var listControl = ListControlViewModel
                                  .Create(key, obj, property, new ProfileConfiguration(configEditor, configuration.Profiles, "Id|Caption|DestinationPath".Split('|')));
                                configEditor.Tabs.Add(new SettingsViewModel(SettingsViewModel.Profiles, () => new List<SettingViewModel> { listControl }));
                            }
                        } else if (listType == typeof(DistributorProfile)) {
                            if (!configEditor.Tabs.Any(t => t.Title == SettingsViewModel.Profiles)) {
                                var configuration = ((DistributorConfiguration)configEditor.Configuration); configuration.Profiles = configuration.Profiles ?? new List<DistributorProfile>(); var listControl = ListControlViewModel
                                  .Create(key, obj, property, new ProfileConfiguration(configEditor, configuration.Profiles, "Id|Caption|DestinationPath|CachePath|ResourcePath".Split('|')));
                                configEditor.Tabs.Add(new SettingsViewModel(SettingsViewModel.Profiles, () => new List<SettingViewModel> { listControl }));
                            }
                        } else if (listType == typeof(HotFolder)) {
                            // Hot folders and sync folders share the Folders title; the list is
                            // made non-null here, and HotFolderConfiguration reads it back through
                            // configEditor.Configuration.
                            if (!configEditor.Tabs.Any(t => t.Title == SettingsViewModel.Folders)) {
                                var configuration = ((OutlookConfiguration)configEditor.Configuration); configuration.HotFolders = configuration.HotFolders ?? new List<HotFolder>(); var listControl = ListControlViewModel
                                  .Create(key, obj, property, new HotFolderConfiguration(configEditor));
                                configEditor.Tabs.Add(new SettingsViewModel(SettingsViewModel.Folders, () => new List<SettingViewModel> { listControl }));
                            }
                        } else if (listType == typeof(SyncFolder)) {
                            if (!configEditor.Tabs.Any(t => t.Title == SettingsViewModel.Folders)) {
                                var configuration = ((SyncConfiguration)configEditor.Configuration); configuration.SyncFolders = configuration.SyncFolders ?? new List<SyncFolder>(); var listControl = ListControlViewModel
                                  .Create(key, obj, property, new SyncFolderConfiguration(configEditor));
                                configEditor.Tabs.Add(new SettingsViewModel(SettingsViewModel.Folders, () => new List<SettingViewModel> { listControl }));
                            }
                        }

                        // The Where after Select drops this null, removing the list property from
                        // this page.
                        return null;
                    }
                    switch (key) {
                        case "LogLevel":
                            return DropdownControlViewModel.Create(key, obj, k.Value, () => logLevels);
                        case "AutoCollectIntervalSeconds":
                            return DropdownControlViewModel.Create(key, obj, k.Value, () => autoCollectIntervalSeconds, true);
                        case "ArchiveOnSendType":
                            return DropdownControlViewModel.Create(key, obj, k.Value, typeof(ArchiveType));
                        case "ArchiveOnSendIdType":
                            return DropdownControlViewModel.Create(key, obj, k.Value, typeof(ArchiveIdType));
                        case "ArchiveOnSendDefaultProfileId":
                            // The lambda rebuilds the choices on each call: an empty entry, then
                            // every Outlook profile Id.
                            return DropdownControlViewModel.Create(key, obj, property, () => new string[] { "" }
                                .Concat(((OutlookConfiguration)configEditor.Configuration).Profiles.Select(p => p.Id)).ToList());
                        // Returning null hides TrackingType from the page.
                        case "TrackingType":
                            return null;
                        default:
                            return base.GetSetting(key, obj, k.Value);
                    }
                }).Where(s => s != null).ToList();
        }
    }
}
