/*
 * Base for configuration types that store named string settings in one list. Lookups go through
 * GetSetting, which returns the first setting with an exactly matching id, and the typed getters
 * parse that string on each call. SetSettingValue adds, updates or removes entries, and Clone<T>
 * gives subclasses a copy holding cloned settings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Tools.Utilities;

namespace Configuration
{
    [DataContract]
    public abstract class Configurable
    {
        [DataMember]
        public List<Setting> Settings { get; set; }

        public Setting GetSetting(string id)
        {
            return Settings?.FirstOrDefault(s => s.Id == id);
        }

        /// <summary>
        /// Distinguishes a missing setting, which gives null, from a present one with no value,
        /// which gives an empty string.
        /// </summary>
        public string GetSettingValue(string id)
        {
            Setting setting = GetSetting(id);
            if (setting == null)
            {
                return null;
            }
            return setting.Value ?? "";
        }

        /// <summary>
        /// A missing or blank setting gives null. A value that does not parse throws, and so does
        /// any T not listed below.
        /// </summary>
        public T? GetSettingValue<T>(string id) where T : struct
        {
            string s = this.GetSettingValue(id);
            if (string.IsNullOrWhiteSpace(s))
            {
                return null;
            }
            else
            {
                if (typeof(T) == typeof(int))
                {
                    return (T)(object)int.Parse(s);
                }
                else if (typeof(T) == typeof(long))
                {
                    return (T)(object)long.Parse(s);
                }
                else if (typeof(T) == typeof(float))
                {
                    // Commas are turned into points before invariant parsing, so "1,5" and "1.5"
                    // both give 1.5.
                    return (T)(object)float.Parse(s.Replace(',', '.'), CultureInfo.InvariantCulture);
                }
                else if (typeof(T) == typeof(double))
                {
                    return (T)(object)double.Parse(s.Replace(',', '.'), CultureInfo.InvariantCulture);
                }
                else if (typeof(T) == typeof(bool))
                {
                    return (T)(object)bool.Parse(s);
                }
                else
                {
                    throw new NotSupportedException($"Unsupported data type: {typeof(T)}");
                }
            }
        }

        /// <summary>
        /// Only a missing or blank setting falls back to defaultValue; a malformed value still
        /// throws from GetSettingValue&lt;T&gt;.
        /// </summary>
        public T GetSettingValueOrDefault<T>(string id, T defaultValue = default(T)) where T : struct
        {
            return this.GetSettingValue<T>(id) ?? defaultValue;
        }

        public Regex GetSettingRegex(string id, RegexOptions options = RegexOptions.IgnoreCase)
        {
            string pattern = GetSettingValue(id);
            return !string.IsNullOrWhiteSpace(pattern) ? new Regex(pattern, options) : null;
        }

        public void SetSettingValue(string id, string value)
        {
            Setting s = this.GetSetting(id);
            if (s != null)
            {
                if (value != null)
                {
                    s.Value = value;
                }
                else
                {
                    // Removing the last setting sets the list to null instead of leaving it empty.
                    // With duplicate ids, only the first match is updated or removed.
                    if (this.Settings.Count > 1)
                    {
                        this.Settings.Remove(s);
                    }
                    else
                    {
                        this.Settings = null;
                    }
                }
            }
            else
            {
                if (value != null)
                {
                    if (this.Settings != null)
                    {
                        this.Settings.Add(new Setting() { Id = id, Value = value });
                    }
                    else
                    {
                        this.Settings = new List<Setting>() { new Setting() { Id = id, Value = value } };
                    }
                }
            }
        }

        [Obsolete]
        public Dictionary<string, string> GetSettingDictionary()
        {
            // ToDictionary throws if two settings share an id; null values become empty strings.
            return Settings?.ToDictionary(s => s.Id, s => s.Value ?? "") ?? new Dictionary<string, string>();
        }

        /// <summary>
        /// Builds a new T holding only cloned settings; subclasses copy their own members onto the
        /// result.
        /// </summary>
        public T Clone<T>() where T : Configurable, new()
        {
            return new T
            {
                Settings = this.Settings != null ? this.Settings.Select(s => s.Clone()).ToList() : null
            };
        }
    }
}
