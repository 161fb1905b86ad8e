/*
 * Runs the sync folder list editor. Each folder is identified by its upper-cased Path through
 * Util.GetId and names one profile Id chosen from a dropdown. Adding asks only for a Path, checked
 * against existing folders ignoring case, and OnAdd then stores the derived Id and turns on
 * Recursive and Enabled. Every access to the folder and profile lists goes through the editor's
 * current configuration, cast to SyncConfiguration.
 */
using Util = ConfigurationEditor.Configuration.Util;
using MvvmValidation;
using System;
using System.Collections.Generic;
using ConfigurationEditor.ViewModels;
using ConfigurationEditor.ViewModels.Controls;
using PluginArchiver.Configuration;
using System.Linq;
using System.Reflection;
using Tools.Utilities;

namespace ConfigurationEditor.Configuration {
    public class SyncFolderConfiguration : ListItemConfiguration {
        /// <summary>
        /// The cast runs on every access, so it follows the editor's current configuration and
        /// throws InvalidCastException if that is not a SyncConfiguration.
        /// </summary>
        private SyncConfiguration Configuration
        {
            get
            {
                return (SyncConfiguration)configEditor.Configuration;
            }
        }

        public SyncFolderConfiguration(ViewModels.ConfigurationEditorViewModel configEditor, string[] settingOrder = null) 
            : base(configEditor, typeof(PluginArchiver.Configuration.SyncFolder), settingOrder)
        {

        }

        protected override SettingViewModel GetSetting(string key, object obj, PropertyInfo property) {
            switch (key) {
                case "ProfileId":
                    // The lambda rebuilds the Id list whenever the dropdown asks, so newly added
                    // profiles show up.
                    return DropdownControlViewModel.Create(key, obj, property, (() => Configuration.Profiles.Select(p => p.Id).ToList()));
                case  "Path":
                    return TextControlViewModel.Create(key, obj, property, true);
                default:
                    return base.GetSetting(key, obj, property);
            }
        }

        public override string GetId(object obj)
        {
            return ((SyncFolder)obj).GetId();
        }

        public override string GetCaption(object obj)
        {
            return ((SyncFolder)obj).GetCaption();
        }

        private RuleResult AssertValidId(object obj)
        {
            return Util.Assert(() =>
            {
                // Ids are upper-cased paths, so c:\Data and C:\DATA both become C:\DATA and clash.
                if (Configuration.SyncFolders.Any((f) => GetId(f).Equals(GetId(obj), StringComparison.OrdinalIgnoreCase)))
                {
                    throw new Exception(Localization.Resources.Get("PATH_EXISTS_MESSAGE"));
                }
            });
        }

        public override SettingsViewModel GetAddSettings(object obj) {
            SyncFolder folder = (SyncFolder)obj;

            List<SettingViewModel> settings = new List<SettingViewModel>()
            {
                TextControlViewModel.Create("Path", folder, PropertyDict["Path"], false, false, true, () => AssertValidId(obj))
            };

            return new SettingsViewModel(SettingsViewModel.AddFolder, () => settings);
        }

        public override void OnAdd(object obj) {
            SyncFolder syncFolder = (SyncFolder)obj;
            syncFolder.Id = GetId(syncFolder);
            syncFolder.Recursive = true;
            syncFolder.Enabled = true;
        }

        public override void OnCopy(object obj) {
            SyncFolder syncFolder = (SyncFolder)obj;
            // Recomputed from Path so the copy's Id matches its own path.
            syncFolder.Id = GetId(syncFolder);
        }

        public override void OnRemove(object obj)
        {
            Configuration.SyncFolders.Remove((SyncFolder)obj);
        }
    }
}
