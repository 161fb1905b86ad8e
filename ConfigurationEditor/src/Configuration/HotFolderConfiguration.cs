/*
 * Controls how the hot folders of an Outlook configuration are edited as list items: which control
 * each HotFolder property gets, and how an entry is added, copied and removed. GetAddSettings
 * shows only a Type dropdown and wires a handler that adds or removes the Path field as Type
 * changes, checking Path against existing ids. The Configuration property casts
 * configEditor.Configuration on each access, so it reads the current HotFolders and Profiles.
 */
using ConfigurationEditor.Localization;
using ConfigurationEditor.ViewModels;
using ConfigurationEditor.ViewModels.Controls;
using MvvmValidation;
using OutlookArchiver.Configuration;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ConfigurationEditor.Configuration {
    public class HotFolderConfiguration : ListItemConfiguration {
        private OutlookConfiguration Configuration => ((OutlookConfiguration)configEditor.Configuration);
        public HotFolderConfiguration(ConfigurationEditorViewModel configEditor, string[] settingOrder = null) : base(configEditor, typeof(HotFolder), settingOrder) {
        }
        protected override SettingViewModel GetSetting(string key, object obj, PropertyInfo property) {
            switch (key) {
                case "Type":
                    return TextControlViewModel.Create(key, obj, property, true);
                case "ProfileId":
                    return DropdownControlViewModel.Create(key, obj, property, () => Configuration.Profiles.Select(p => p.Id).ToList());
                case "Path":
                    return TextControlViewModel.Create(key, obj, property, true);
                default:
                    return base.GetSetting(key, obj, property);
            }
        }
        public override string GetId(object obj) => Util.GetId((HotFolder)obj);
        public override string GetCaption(object obj) => Util.GetCaption((HotFolder)obj);
        private RuleResult AssertValidId(object obj) {
            return Util.Assert(() => {
                // Rejects an id that equals any existing hot folder's id ignoring case, so ids
                // differing only in letter case collide; Util.Assert runs this check and yields
                // the RuleResult.
                if (Configuration.HotFolders.Any(f => GetId(f).Equals(GetId(obj), StringComparison.InvariantCultureIgnoreCase))) {
                    throw new Exception(Resources.Get("PATH_EXISTS_MESSAGE"));
                }
            });
        }
        private void AddTypePropertyChangedEvent(IList<SettingViewModel> settings, HotFolder hotFolder) {
            // First throws if there is no Type setting, so it must be added before this call. The
            // handler runs on any property change of that setting.
            settings.First(s => s.Key == "Type").PropertyChanged += (_, e) => {
                var pathSetting = settings.FirstOrDefault(s => s.Key == "Path");
                // The Single type has no Path, so the field is removed and the value cleared;
                // Remove just returns false when the field is already gone.
                if (hotFolder.GetHotFolderType() == HotFolderType.Single) {

                    settings.Remove(pathSetting);
                    hotFolder.Path = null;
                } else {
                    // This check stops repeated Type changes from adding a second Path field.
                    if (pathSetting == null) {
                        settings.Add(TextControlViewModel.Create("Path", hotFolder, PropertyDict["Path"], false, false, true, () => AssertValidId(hotFolder)));
                    }
                }
            };
        }
        public override SettingsViewModel GetAddSettings(object obj) {
            // When a Single hot folder already exists, Single is left out of the Type choices, so
            // the add dialog cannot create a second one.
            var settings = new ObservableCollection<SettingViewModel> {
                DropdownControlViewModel.Create("Type", obj, PropertyDict["Type"], typeof(HotFolderType),
                    Configuration.HotFolders.Any(f => f.GetHotFolderType() == HotFolderType.Single)
                             ? typeof(HotFolderType).GetEnumNames().Where(n => n != HotFolderType.Single.ToString()).ToList()
                             : null, true)
            };
            AddTypePropertyChangedEvent(settings, (HotFolder)obj);
            return new SettingsViewModel(SettingsViewModel.AddFolder, () => settings);
        }
        public override void OnAdd(object obj) {
            var hotFolder = (HotFolder)obj;
            if (hotFolder.GetHotFolderType() == HotFolderType.Single) {
                hotFolder.Path = null;
            }
            // New entries start recursive and enabled, whatever the add dialog set.
            hotFolder.Recursive = true;
            hotFolder.Enabled = true;
        }
        public override void OnCopy(object obj) {
            var hotFolder = (HotFolder)obj;
            // The copy starts without a Path instead of reusing the source's.
            hotFolder.Path = null;
        }
        public override void OnRemove(object obj) {
            Configuration.HotFolders.Remove((HotFolder)obj);
        }
    }
}
