/*
 * Builds the editor rows for a profile's custom properties: an Id, a Type picked from five type
 * names, and a Value whose control depends on that type. GetSettings and GetAddSettings both hold
 * their controls in an ObservableCollection and hook the Type control. Changing the type then
 * swaps the Value control and resets the value to that type's default. An Id typed when adding is
 * checked case-insensitively against the owning profile's existing properties.
 */
using MvvmValidation;
using Configuration;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ConfigurationEditor.ViewModels;
using ConfigurationEditor.ViewModels.Controls;
using Tools.Utilities;
using PluginArchiver.Configuration;
using System.Linq;
using System.Reflection;
using PropertyType = Tools.Utilities.Util.PropertyType;

namespace ConfigurationEditor.Configuration {
    public class PropertyConfiguration : ListItemConfiguration {
        /// <summary>
        /// Names offered by the Type dropdown; only these five types can be picked.
        /// </summary>
        private static readonly List<string> types = new List<string>
        {
            PropertyType.STRING.ToString(),
            PropertyType.INTEGER.ToString(),
            PropertyType.DOUBLE.ToString(),
            PropertyType.BOOLEAN.ToString(),
            PropertyType.DATE.ToString()
        };

        /// <summary>
        /// The owning profile, whose Properties list is used by the duplicate-Id check.
        /// </summary>
        private PluginArchiver.Configuration.Profile profile;

        /// <summary>
        /// Reflection handle for Property.Value, shared by every Value control. The key it reads is
        /// a const, so it is already set when this static initializer runs.
        /// </summary>
        private static readonly PropertyInfo propertyValueProperty = typeof(global::Configuration.Property).GetProperty(propertyValueKey);
        private const string propertyIdKey = "Id";
        private const string propertyTypeKey = "Type";
        private const string propertyValueKey = "Value";

        public PropertyConfiguration(ViewModels.ConfigurationEditorViewModel configEditor, PluginArchiver.Configuration.Profile profile, string[] settingOrder = null) : base(configEditor, typeof(global::Configuration.Property), settingOrder)
        {
            this.profile = profile;
        }

        /// <summary>
        /// Valid only when the text converts to Int64 under the invariant culture, so "42" passes
        /// while "4.2" and "abc" fail.
        /// </summary>
        private static RuleResult AssertValidInteger(string value) {
            return Util.AssertChangeType(value, typeof(Int64));
        }

        /// <summary>
        /// Uses the invariant culture, so the decimal separator is a dot: "2.5" passes and "abc"
        /// fails.
        /// </summary>
        private static RuleResult AssertValidFloat(string value) {
            return Util.AssertChangeType(value, typeof(Double));
        }

        private static SettingViewModel GetPropertyValueControl(global::Configuration.Property property) {
            // Picks the Value control from the property's current type. STRING and any unlisted
            // type get a plain text control.
            switch (property.GetPropertyType()) {
                case PropertyType.INTEGER:
                    return TextControlViewModel<long>.Create(propertyValueKey, property, propertyValueProperty, false, c => AssertValidInteger(c));
                case PropertyType.DOUBLE:
                    return TextControlViewModel<double>.Create(propertyValueKey, property, propertyValueProperty, false, c => AssertValidFloat(c));
                case PropertyType.BOOLEAN:
                    return BooleanControlViewModel.Create(propertyValueKey, property, propertyValueProperty, false);
                case PropertyType.DATE:
                    return DateControlViewModel.Create(propertyValueKey, property, propertyValueProperty, false);
                default:
                    return TextControlViewModel.Create(propertyValueKey, property, propertyValueProperty);
            }
        }

        /// <summary>
        /// The value a property takes when its type changes. Switching to DATE sets today's date,
        /// and a type not listed here gets an empty string.
        /// </summary>
        private static object GetPropertyDefaultValue(PropertyType propertyType) {
            switch (propertyType) {
                case PropertyType.INTEGER:
                    return 0;
                case PropertyType.DOUBLE:
                    return 0D;
                case PropertyType.BOOLEAN:
                    return false;
                case PropertyType.DATE:
                    return DateTime.Today;
                default:
                    return "";
            }
        }

        protected override SettingViewModel GetSetting(string key, object obj, PropertyInfo property)
        {
            switch (key)
            {
                case propertyIdKey:
                    return TextControlViewModel.Create(key, obj, property, true);
                case propertyTypeKey: return DropdownControlViewModel.Create(key, obj, property, () => types, false, true);
                case propertyValueKey: return GetPropertyValueControl((global::Configuration.Property)obj);
            }

            // Keys other than Id, Type and Value produce no control.
            return null;
        }

        private void AddTypePropertyChangedEvent(IList<SettingViewModel> settings, global::Configuration.Property property)
        {
            // Change value when type changed.
            settings.First(s => s.Key == propertyTypeKey).PropertyChanged += (_, e) => {
                settings.Remove(settings.FirstOrDefault(s => s.Key == propertyValueKey));
                property.Value = GetPropertyDefaultValue(property.GetPropertyType());
                settings.Add(GetPropertyValueControl(property));
            };
        }

        public override IList<SettingViewModel> GetSettings(object obj)
        {
            global::Configuration.Property property = (global::Configuration.Property)obj;
            // Copied into an ObservableCollection so the bound view sees the Value control swap
            // made by the handler.
            ObservableCollection<SettingViewModel> settings = new ObservableCollection<SettingViewModel>(base.GetSettings(property));

            AddTypePropertyChangedEvent(settings, property);

            return settings;
        }

        public override string GetId(object obj) {
            return ((global::Configuration.Property)obj).Id;
        }

        private RuleResult AssertValidId(object obj)
        {
            return Util.Assert(() =>
            {
                // Compares with the profile's existing properties, ignoring case. The message of
                // any exception thrown here becomes the invalid result.
                if (profile.Properties.Any((p) => GetId(p).Equals(GetId(obj), StringComparison.OrdinalIgnoreCase)))
                {
                    throw new Exception(Localization.Resources.Get("ID_EXISTS_MESSAGE"));
                }
            });
        }

        public override SettingsViewModel GetAddSettings(object obj) {
            // Only Id and Type are asked for at first; a Value control appears once the Type
            // changes.
            var settings = new ObservableCollection<SettingViewModel>()
            {
                TextControlViewModel.Create(propertyIdKey, obj, PropertyDict[propertyIdKey], false, false, true, () => AssertValidId(obj)),
                GetSetting(propertyTypeKey, obj, PropertyDict[propertyTypeKey])
            };

            AddTypePropertyChangedEvent(settings, (global::Configuration.Property)obj);

            return new SettingsViewModel(SettingsViewModel.AddProperty, () => settings);
        }
    }
}
