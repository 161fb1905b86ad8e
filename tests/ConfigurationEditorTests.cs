/*
 * Drives the configuration editor's view-models against configuration files the tests write, then
 * deserializes the saved files to check the edits. Each test serializes a configuration into a
 * fresh directory and opens it with ConfigurationEditorViewModel and a mode string. It changes
 * settings on the tabs, adds and removes list entries through the Add and Remove helpers, and runs
 * SaveCommand. Those helpers repeat the list commands' sequence on the list configuration and the
 * list view-model, so they must keep that order. The static constructor sets up the editor's
 * string table before any test builds a view-model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ConfigurationEditor.Configuration;
using ConfigurationEditor.ViewModels;
using ConfigurationEditor.ViewModels.Controls;
using OutlookArchiver.Configuration;
using PdfDistributor.Configuration;
using PluginArchiver.Configuration;
using Tools.Utilities.Checker;
using Tools.Utilities.Util;
using Xunit;
using Property = global::Configuration.Property;

namespace Tests
{
    /// <summary>
    /// The configuration editor (001), through its view-models: WPF does not run under
    /// Mono, so the windows are read, not run. The list commands Add, Copy and Remove open a WPF
    /// dialog or message box; the tests do what those commands do around it (<see cref="Add"/>,
    /// <see cref="Remove"/>).
    /// </summary>
    public class ConfigurationEditorTests
    {
        /// <summary>
        /// Runs once before the first test of this class.
        /// </summary>
        static ConfigurationEditorTests()
        {
            // What the editor's App does first: its string table is read from its own assembly.
            var assembly = typeof(ConfigurationEditorViewModel).Assembly;
            // Initialize is static, so the target is null. If the type lookup returns null, the
            // exception here surfaces as a type initializer failure for every test in the class.
            assembly.GetType("ConfigurationEditor.Localization.Resources").GetMethod("Initialize").Invoke(null, new object[] { assembly });
        }

        /// <summary>
        /// Single fails the test on a missing or repeated key. IsAssignableFrom accepts subclasses,
        /// so TextControlViewModel also finds a TextControlViewModel&lt;long&gt;.
        /// </summary>
        static T Setting<T>(IEnumerable<SettingViewModel> settings, string key) where T : SettingViewModel
        {
            return Assert.IsAssignableFrom<T>(settings.Single(s => s.Key == key));
        }

        /// <summary>
        /// What AddCommand (obj null) and CopyCommand (obj the selected entry) do: the add dialog's
        /// settings are filled in, OK needs all of them valid, and the entry is added and selected.
        /// </summary>
        static object Add(ListControlViewModel list, ListItemConfiguration configuration, Action<IList<SettingViewModel>> fill, object copied = null)
        {
            // CreateInstance gets null for an add or the copied entry for a copy. OnAdd or OnCopy
            // then prepares the new object for that case.
            var obj = configuration.CreateInstance(copied);
            if (copied == null) configuration.OnAdd(obj); else configuration.OnCopy(obj);

            // The dialog's settings write into obj itself: a caption typed here is what ends up
            // saved.
            var dialog = configuration.GetAddSettings(obj);
            fill(dialog.Settings);
            // The entry is added only once every dialog setting is valid, as the dialog's OK
            // requires.
            Assert.True(dialog.Settings.All(s => s.IsValid()));

            // Value is the list that gets saved, and Items is what the view shows. Both must get
            // the entry, or a saved file and the screen would differ.
            list.Value.Add(obj);
            // The new item is selected, so callers edit the new entry through SelectedItem right
            // after adding.
            list.Items.Add(list.SelectedItem = new ListItemViewModel(configuration, obj));
            return obj;
        }

        /// <summary>What RemoveCommand does once its question is answered yes.</summary>
        static void Remove(ListControlViewModel list, ListItemConfiguration configuration, ListItemViewModel item)
        {
            // Selection comes first because RemoveCommand's CanExecute depends on it. With the
            // default profile selected, the command is disabled.
            list.SelectedItem = item;
            Assert.True(list.RemoveCommand.CanExecute(null));
            list.Value.Remove(item.Object);
            // OnRemove lets the list configuration react. In the Outlook test it clears references
            // to a removed profile.
            configuration.OnRemove(item.Object);
            list.Items.Remove(item);
            // Selection moves to the first remaining item, or to null when the list is empty.
            list.SelectedItem = list.Items.FirstOrDefault();
        }

        /// <summary>Adds a profile through the add dialog's Id (required, unique), Caption and DestinationPath.</summary>
        static T AddProfile<T>(ConfigurationEditorViewModel editor, ListControlViewModel profiles, string id, string destinationPath) where T : PluginArchiver.Configuration.Profile
        {
            return (T)Add(profiles, new ProfileConfiguration(editor, profiles.Value), settings =>
            {
                // The add dialog asks for exactly these three settings, in this order.
                Assert.Equal(new[] { "Id", "Caption", "DestinationPath" }, settings.Select(s => s.Key));
                var idSetting = Setting<TextControlViewModel>(settings, "Id");
                // Id starts empty and invalid because it is required. DEFAULT is refused too, and
                // each configuration used here already has a profile named Default.
                Assert.False(idSetting.IsValid());
                idSetting.Value = "DEFAULT";
                Assert.False(idSetting.IsValid());
                idSetting.Value = id;
                Setting<TextControlViewModel>(settings, "Caption").Value = id + " caption";
                Setting<FolderDialogControlViewModel>(settings, "DestinationPath").Value = destinationPath;
            });
        }

        [Fact]
        public void OutlookConfigurationIsEditedAndSaved()
        {
            var dir = TestUtil.NewDirectory();
            var path = TestUtil.Child(dir, "OutlookConfiguration.xml");
            // Default holds ArchiveType 1, ArchivingOptions 3 and a Source property. Other is
            // named by a hot folder and by ArchiveOnSendDefaultProfileId, so removing it later
            // shows those references being cleared.
            new FileInfo(path).Serialize(new OutlookConfiguration
            {
                Profiles = new List<OutlookProfile>
                {
                    new OutlookProfile { Id = "Default", DestinationPath = TestUtil.Child(dir, "archive"), ArchiveType = 1, ReArchiveType = "Create", ArchivingOptions = 3, Default = true, Enabled = true,
                        Properties = new List<Property> { new Property("Source", "Email") } },
                    new OutlookProfile { Id = "Other", DestinationPath = TestUtil.Child(dir, "other"), ArchivingOptions = 1, Enabled = true },
                },
                AutoCollectIntervalSeconds = -1,
                HotFolders = new List<HotFolder>
                {
                    new HotFolder { Type = HotFolderType.Inbox.ToString(), Recursive = true },
                    new HotFolder { Type = HotFolderType.Directory.ToString(), Path = @"C:\Outlook", ProfileId = "Other", Recursive = true },
                },
                ArchiveOnSendType = 4,
                ArchiveOnSendDefaultProfileId = "Other",
                TrackingType = "",
                LogLevel = "DEBUG",
            });

            // The mode outlook makes the editor build three tabs for this configuration type.
            var editor = new ConfigurationEditorViewModel(path, "outlook");
            Assert.Equal(new[] { SettingsViewModel.General, SettingsViewModel.Profiles, SettingsViewModel.Folders }, editor.Tabs.Select(t => t.Title));

            // General: int settings chosen by name or from a list that also takes typed values.
            var general = editor.Tabs[0].Settings;
            // TrackingType, stored as an empty string, gets no editor on the General tab.
            Assert.DoesNotContain(general, s => s.Key == "TrackingType");
            var archiveOnSendType = Setting<DropdownControlViewModel>(general, "ArchiveOnSendType");
            Assert.Equal("Ask", archiveOnSendType.Value);
            // The stored 4 shows as Ask. Choosing Profile by name is saved as 8, as checked after
            // saving.
            archiveOnSendType.Value = "Profile";
            var interval = Setting<DropdownControlViewModel>(general, "AutoCollectIntervalSeconds");
            // The interval dropdown is editable, so a typed value such as 90 is accepted as well
            // as list items. The -1 from the file shows as its text.
            Assert.True(interval.IsEditable);
            Assert.Equal("-1", interval.Value);
            interval.Value = "90";
            // The profile choices start with an empty entry, meaning no profile.
            Assert.Equal(new[] { "", "Default", "Other" }, Setting<DropdownControlViewModel>(general, "ArchiveOnSendDefaultProfileId").Items);

            // Profiles: the default one is selected first and cannot be removed.
            var profiles = Assert.IsType<ListControlViewModel>(editor.Tabs[1].Settings.Single());
            Assert.Equal(new[] { "Default", "Other" }, profiles.Items.Select(i => i.Caption));
            // Default is selected first and is the default profile, so it cannot be removed.
            Assert.False(profiles.RemoveCommand.CanExecute(null));
            var defaultSettings = profiles.SelectedItem.Settings;
            Assert.Equal("Id|Caption|DestinationPath|SubjectType|ArchiveOriginal".Split('|'), defaultSettings.Select(s => s.Key).Take(5));
            // The Id of an existing profile is shown but cannot be changed.
            Assert.False(Setting<TextControlViewModel>(defaultSettings, "Id").IsEnabled);
            // ArchivingOptions 3 in the file shows as BODY_AND_ATTACHMENTS, and ArchiveType 1
            // shows as Archive.
            Assert.Equal(OutlookArchiver.Configuration.ArchivingOptions.BODY_AND_ATTACHMENTS.ToString(), Setting<DropdownControlViewModel>(defaultSettings, "ArchivingOptions").Value);
            Assert.Equal("Archive", Setting<DropdownControlViewModel>(defaultSettings, "ArchiveType").Value);
            Assert.Equal("Create", Setting<DropdownControlViewModel>(defaultSettings, "ReArchiveType").Value);
            Assert.DoesNotContain(defaultSettings, s => s.Key == "EntryID");

            var project = AddProfile<OutlookProfile>(editor, profiles, "Project", TestUtil.Child(dir, "project"));
            // A new profile starts with BODY_AND_ATTACHMENTS. The next line changes it to
            // ATTACHMENTS through the selected item, which is the new profile.
            Assert.Equal((int)OutlookArchiver.Configuration.ArchivingOptions.BODY_AND_ATTACHMENTS, project.ArchivingOptions);
            Setting<DropdownControlViewModel>(profiles.SelectedItem.Settings, "ArchivingOptions").Value = OutlookArchiver.Configuration.ArchivingOptions.ATTACHMENTS.ToString();

            // A custom property of the new profile: its value control follows its type, and a value
            // that is no integer makes the configuration invalid, so it cannot be saved.
            var properties = Setting<ListControlViewModel>(profiles.SelectedItem.Settings, "Properties");
            // Choosing INTEGER as Type turns the last dialog setting, the value, into a long text
            // control.
            Add(properties, new PropertyConfiguration(editor, project), settings =>
            {
                Setting<TextControlViewModel>(settings, "Id").Value = "Count";
                Setting<DropdownControlViewModel>(settings, "Type").Value = Tools.Utilities.Util.PropertyType.INTEGER.ToString();
                Assert.IsType<TextControlViewModel<long>>(settings.Last());
            });
            var count = Setting<TextControlViewModel>(properties.SelectedItem.Settings, "Value");
            Assert.IsType<TextControlViewModel<long>>(count);
            // Typing a non-number throws and leaves the editor invalid, which disables saving.
            Assert.ThrowsAny<Exception>(() => count.Value = "many");
            Assert.False(editor.IsValid());
            Assert.False(editor.SaveCommand.CanExecute(null));
            // 3000000000 exceeds the int range but fits a long, so the editor becomes valid again.
            // The value finally saved is 42.
            count.Value = "3000000000";
            Assert.True(editor.SaveCommand.CanExecute(null));
            Assert.Equal("3000000000", count.Value);
            count.Value = "42";

            // Hot folders: a directory added (its path required and unique), the Inbox one removed.
            var folders = Assert.IsType<ListControlViewModel>(editor.Tabs[2].Settings.Single());
            // Type starts unset and invalid. The path c:\outlook is refused because C:\Outlook is
            // already a hot folder and differs only in case.
            var hotFolderConfiguration = new HotFolderConfiguration(editor);
            var mail = TestUtil.Child(dir, "mail");
            var added = (HotFolder)Add(folders, hotFolderConfiguration, settings =>
            {
                var type = Setting<DropdownControlViewModel>(settings, "Type");
                Assert.False(type.IsValid());
                type.Value = HotFolderType.Directory.ToString();
                var folderPath = Setting<TextControlViewModel>(settings, "Path");
                folderPath.Value = @"c:\outlook";
                Assert.False(folderPath.IsValid());
                folderPath.Value = mail;
            });
            // Copy is enabled for hot folders, unlike distributor profiles.
            Assert.True(folders.CopyCommand.CanExecute(null));
            Setting<DropdownControlViewModel>(folders.SelectedItem.Settings, "ProfileId").Value = "Project";
            // <Inbox> is the caption of the Inbox folder, which has no path.
            Remove(folders, hotFolderConfiguration, folders.Items.Single(i => i.Caption == "<Inbox>"));

            // Removing a profile clears the hot folder and archive-on-send settings that named it.
            Remove(profiles, new ProfileConfiguration(editor, profiles.Value), profiles.Items.Single(i => i.Caption == "Other"));

            // Saving writes to the path the editor was opened on, which is where the result is
            // read back from.
            editor.SaveCommand.Execute(null);

            var saved = new FileChecker<OutlookConfiguration>(path).Deserialize();
            Assert.Equal(new[] { "Default", "Project" }, saved.Profiles.Select(p => p.Id));
            var savedProject = saved.GetProfile("Project");
            Assert.Equal("Project caption", savedProject.Caption);
            Assert.Equal(TestUtil.Child(dir, "project"), savedProject.DestinationPath);
            Assert.Equal((int)OutlookArchiver.Configuration.ArchivingOptions.ATTACHMENTS, savedProject.ArchivingOptions);
            Assert.True(savedProject.Enabled);
            Assert.Equal(42L, savedProject.Properties.Single(p => p.Id == "Count").Value);
            Assert.Equal("Email", saved.GetProfile("Default").Properties.Single().Value);
            // Profile, chosen on the General tab, is stored as 8.
            Assert.Equal(8, saved.ArchiveOnSendType);
            Assert.Equal(90, saved.AutoCollectIntervalSeconds);
            // Cleared because the profile it named, Other, was removed.
            Assert.True(string.IsNullOrEmpty(saved.ArchiveOnSendDefaultProfileId));
            // The Inbox folder is gone. The directory folder from the file keeps its original
            // casing, and the new one follows it.
            Assert.Equal(new[] { @"C:\Outlook", mail }, saved.HotFolders.Select(f => f.Path));
            // This folder named Other, so removing that profile left it without one.
            Assert.Null(saved.HotFolders[0].ProfileId);
            Assert.Equal("Project", saved.HotFolders[1].ProfileId);
            Assert.True(saved.HotFolders[1].Enabled);
        }

        /// <summary>
        /// Two string properties whose XmlElement attributes give no element name, one of them
        /// nullable.
        /// </summary>
        public class UnnamedElements
        {
            [System.Xml.Serialization.XmlElement]
            public string First { get; set; }

            [System.Xml.Serialization.XmlElement(IsNullable = true)]
            public string Second { get; set; }
        }

        // An XmlElement attribute without a name keys its editor by the property's name.
        [Fact]
        public void EachPropertyWithAnUnnamedXmlElementGetsAnEditor()
        {
            // Keys are sorted before comparing, so only which editors exist is tested, not their
            // order.
            var settings = new ConfigurationEditor.Configuration.Configuration(null, typeof(UnnamedElements)).GetSettings(new UnnamedElements());
            Assert.Equal(new[] { "First", "Second" }, settings.Select(s => s.Key).OrderBy(k => k));
        }

        [Fact]
        public void WordConfigurationIsEditedAndSaved()
        {
            var dir = TestUtil.NewDirectory();
            var path = TestUtil.Child(dir, "SyncConfiguration.xml");
            var sync1 = TestUtil.Child(dir, "sync1");
            // The sync folder's Id is its path upper-cased, and it points at Hidden. Default
            // stores MSG, which is not among the sync choices.
            new FileInfo(path).Serialize(new SyncConfiguration
            {
                Profiles = new List<SyncProfile>
                {
                    new SyncProfile { Id = "Default", DestinationPath = TestUtil.Child(dir, "archive"), ArchivingOptions = (int)PluginArchiver.Configuration.ArchivingOptions.MSG, Default = true, Enabled = true,
                        Properties = new List<Property> { new Property("Source", "File system"), new Property("Date", "Auto") } },
                    new SyncProfile { Id = "Hidden", DestinationPath = TestUtil.Child(dir, "hidden"), Enabled = true },
                },
                SyncFolders = new List<SyncFolder>
                {
                    new SyncFolder { Id = sync1.ToUpper(), ProfileId = "Hidden", Path = sync1, Recursive = true, Enabled = true },
                },
                LogLevel = "DEBUG",
            });

            // The mode word opens this sync configuration with the same three tabs.
            var editor = new ConfigurationEditorViewModel(path, "word");
            Assert.Equal(new[] { SettingsViewModel.General, SettingsViewModel.Profiles, SettingsViewModel.Folders }, editor.Tabs.Select(t => t.Title));
            Setting<DropdownControlViewModel>(editor.Tabs[0].Settings, "LogLevel").Value = "ERROR";

            // Sync profiles choose only between Copy and Move, and have no archive type.
            var profiles = Assert.IsType<ListControlViewModel>(editor.Tabs[1].Settings.Single());
            Assert.Equal(new[] { "Default", "Hidden" }, profiles.Items.Select(i => i.Caption));
            var defaultSettings = profiles.SelectedItem.Settings;
            var archivingOptions = Setting<DropdownControlViewModel>(defaultSettings, "ArchivingOptions");
            Assert.Equal(new[] { PluginArchiver.Configuration.ArchivingOptions.Copy.ToString(), PluginArchiver.Configuration.ArchivingOptions.Move.ToString() }, archivingOptions.Items);
            // Even though the file holds MSG, the value shown must be one of Copy and Move.
            Assert.Contains(archivingOptions.Value, archivingOptions.Items);
            Assert.DoesNotContain(defaultSettings, s => s.Key == "ArchiveType");
            Assert.False(profiles.RemoveCommand.CanExecute(null));

            // The custom properties' value controls follow their type.
            var properties = Setting<ListControlViewModel>(defaultSettings, "Properties");
            var source = properties.Items[0].Settings;
            // Changing Type swaps the Value control: BOOLEAN gives a boolean control and DATE a
            // date control. The saved values are true and that date.
            Setting<DropdownControlViewModel>(source, "Type").Value = Tools.Utilities.Util.PropertyType.BOOLEAN.ToString();
            Setting<BooleanControlViewModel>(source, "Value").Value = true;
            var date = properties.Items[1].Settings;
            Setting<DropdownControlViewModel>(date, "Type").Value = Tools.Utilities.Util.PropertyType.DATE.ToString();
            Setting<DateControlViewModel>(date, "Value").Value = new DateTime(2024, 5, 17, 0, 0, 0, DateTimeKind.Utc);

            var scans = AddProfile<SyncProfile>(editor, profiles, "Scans", TestUtil.Child(dir, "scans"));
            // A new sync profile starts with Copy.
            Assert.Equal((int)PluginArchiver.Configuration.ArchivingOptions.Copy, scans.ArchivingOptions);
            Setting<DropdownControlViewModel>(profiles.SelectedItem.Settings, "ArchivingOptions").Value = PluginArchiver.Configuration.ArchivingOptions.Move.ToString();

            // Sync folders: one added and one copied (a path already there is refused), the first removed.
            var folders = Assert.IsType<ListControlViewModel>(editor.Tabs[2].Settings.Single());
            var syncFolderConfiguration = new SyncFolderConfiguration(editor);
            var sync2 = TestUtil.Child(dir, "sync2");
            Add(folders, syncFolderConfiguration, settings =>
            {
                var folderPath = Setting<TextControlViewModel>(settings, "Path");
                // Path is empty and invalid until filled in.
                Assert.False(folderPath.IsValid());
                folderPath.Value = sync2;
            });
            Setting<DropdownControlViewModel>(folders.SelectedItem.Settings, "ProfileId").Value = "Scans";
            // Selects the folder read from the file, so it is the one copied.
            folders.SelectedItem = folders.Items[0];
            Assert.True(folders.CopyCommand.CanExecute(null));
            var sync3 = TestUtil.Child(dir, "sync3");
            // The copied object is passed, and its path, sync1, is refused until changed because
            // that folder already exists.
            Add(folders, syncFolderConfiguration, settings =>
            {
                var folderPath = Setting<TextControlViewModel>(settings, "Path");
                Assert.False(folderPath.IsValid());
                folderPath.Value = sync3;
            }, folders.SelectedItem.Object);
            // Removes the original sync1 folder, leaving sync2 with profile Scans and the copy
            // sync3 with Hidden, taken over from sync1.
            Remove(folders, syncFolderConfiguration, folders.Items[0]);

            Assert.True(editor.IsValid());
            editor.SaveCommand.Execute(null);

            var saved = new FileChecker<SyncConfiguration>(path).Deserialize();
            Assert.Equal(new[] { "Default", "Hidden", "Scans" }, saved.Profiles.Select(p => p.Id));
            Assert.Equal("ERROR", saved.LogLevel);
            var savedDefault = saved.GetProfile("Default");
            Assert.Equal(true, savedDefault.Properties[0].Value);
            // Only the date part is compared after saving.
            Assert.Equal(new DateTime(2024, 5, 17), ((DateTime)savedDefault.Properties[1].Value).Date);
            var savedScans = saved.GetProfile("Scans");
            Assert.Equal(TestUtil.Child(dir, "scans"), savedScans.DestinationPath);
            Assert.Equal((int)PluginArchiver.Configuration.ArchivingOptions.Move, savedScans.ArchivingOptions);
            Assert.Equal(new[] { sync2, sync3 }, saved.SyncFolders.Select(f => f.Path));
            Assert.Equal(new[] { "Scans", "Hidden" }, saved.SyncFolders.Select(f => f.ProfileId));
            // Both folders are recursive and enabled: the copy carried these over from sync1, and
            // the added folder got them when created.
            Assert.All(saved.SyncFolders, f => Assert.True(f.Recursive && f.Enabled));
        }

        [Fact]
        public void DistributorConfigurationIsEditedAndSaved()
        {
            var dir = TestUtil.NewDirectory();
            var path = TestUtil.Child(dir, "DistributorConfiguration.xml");
            // Default has cache and resource paths, and Old is removed later.
            new FileInfo(path).Serialize(new DistributorConfiguration
            {
                Profiles = new List<DistributorProfile>
                {
                    new DistributorProfile { Id = "Default", DestinationPath = TestUtil.Child(dir, "out"), CachePath = TestUtil.Child(dir, "cache"), ResourcePath = TestUtil.Child(dir, "resources"), Default = true, Enabled = true },
                    new DistributorProfile { Id = "Old", DestinationPath = TestUtil.Child(dir, "old"), Enabled = true },
                },
                LogLevel = "DEBUG",
            });

            // The mode distributor has no Folders tab.
            var editor = new ConfigurationEditorViewModel(path, "distributor");
            Assert.Equal(new[] { SettingsViewModel.General, SettingsViewModel.Profiles }, editor.Tabs.Select(t => t.Title));

            var profiles = Assert.IsType<ListControlViewModel>(editor.Tabs[1].Settings.Single());
            Assert.Equal(new[] { "Default", "Old" }, profiles.Items.Select(i => i.Caption));
            // CachePath and ResourcePath follow DestinationPath in the profile settings.
            Assert.Equal("Id|Caption|DestinationPath|CachePath|ResourcePath".Split('|'), profiles.SelectedItem.Settings.Select(s => s.Key).Take(5));
            Assert.False(profiles.RemoveCommand.CanExecute(null));
            // DistributorProfile has only the generic Clone<T> it inherits, so it is not copied.
            Assert.False(profiles.CopyCommand.CanExecute(null));

            AddProfile<DistributorProfile>(editor, profiles, "Letters", TestUtil.Child(dir, "letters"));
            // Letters is selected after adding, so this sets its cache path.
            Setting<FolderDialogControlViewModel>(profiles.SelectedItem.Settings, "CachePath").Value = TestUtil.Child(dir, "letters-cache");
            Remove(profiles, new ProfileConfiguration(editor, profiles.Value), profiles.Items.Single(i => i.Caption == "Old"));

            Assert.True(editor.IsValid());
            editor.SaveCommand.Execute(null);

            var saved = new FileChecker<DistributorConfiguration>(path).Deserialize();
            Assert.Equal(new[] { "Default", "Letters" }, saved.Profiles.Select(p => p.Id));
            // Default's cache path is unchanged by the edits to the other profiles.
            Assert.Equal(TestUtil.Child(dir, "cache"), saved.Profiles[0].CachePath);
            Assert.Equal("Letters caption", saved.Profiles[1].Caption);
            Assert.Equal(TestUtil.Child(dir, "letters"), saved.Profiles[1].DestinationPath);
            Assert.Equal(TestUtil.Child(dir, "letters-cache"), saved.Profiles[1].CachePath);
            Assert.True(saved.Profiles[1].Enabled);
        }
    }
}
