/*
 * Per-user settings that Validate repairs in place and that GetArgs exposes as format arguments.
 * Validate resets a blank or unknown language and a non-boolean editor flag, fills a missing
 * email, display name or machine name from SysInfoUtil.SysInfoArgs, and returns whether anything
 * was written. GetArgs returns display name, email and machine name in that fixed order, which
 * UploadProfile relies on when it places these values after the environment arguments.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using PluginArchiver.Configuration.res;
using Tools.Utilities.Util;

namespace PluginArchiver.Configuration
{
  [XmlRoot("configuration")]
  public class UserSettings : global::Configuration.Configurable
  {
    /// <summary>
    /// Keys are compared ignoring case, so a stored language id that differs only in case still
    /// passes Validate.
    /// </summary>
    public static readonly Dictionary<string, string> languages = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase)
    {
      {Properties.eng_US_Id, Resources.eng_US_EnglishName},
      {Properties.fre_FR_Id, Resources.fre_FR_EnglishName},
      {Properties.ger_DE_Id, Resources.ger_DE_EnglishName},
      {Properties.ita_IT_Id, Resources.ita_IT_EnglishName}
    };

    public static readonly string language = Properties.language;
    public static readonly string archiverOptionsEditorEnabled = Properties.archiverOptionsEditorEnabled;

    public bool Validate()
    {
      var changed = false;

      var value = GetSettingValue(language);

      if (string.IsNullOrWhiteSpace(value) || !languages.ContainsKey(value))
      {
        // The fallback value from AppSettings is written without being checked against languages.
        SetSettingValue(language, Configuration.AppSettings[Properties.language]);
        changed = true;
      }

      value = GetSettingValue(archiverOptionsEditorEnabled);

      if (string.IsNullOrWhiteSpace(value) || !bool.TryParse(value, out _))
      {
        SetSettingValue(archiverOptionsEditorEnabled, bool.FalseString);
        changed = true;
      }

      // These three settings are tested for presence with GetSetting, not for a blank value as the
      // two checks above are.
      if (GetSetting(SysInfoUtil.UserPrincipal_EmailAddress) == null)
      {
        SetSettingValue(SysInfoUtil.UserPrincipal_EmailAddress, (string)SysInfoUtil.SysInfoArgs[2]);
        changed = true;
      }

      if (GetSetting(SysInfoUtil.UserPrincipal_DisplayName) == null)
      {
        SetSettingValue(SysInfoUtil.UserPrincipal_DisplayName, (string)SysInfoUtil.SysInfoArgs[1]);
        changed = true;
      }

      if (GetSetting(SysInfoUtil.Environment_MachineName) == null)
      {
        SetSettingValue(SysInfoUtil.Environment_MachineName, (string)SysInfoUtil.SysInfoArgs[5]);
        changed = true;
      }

      return changed;
    }

    public List<object> GetArgs()
    {
      return new List<object>
      {
        GetSettingValue(SysInfoUtil.UserPrincipal_DisplayName),
        GetSettingValue(SysInfoUtil.UserPrincipal_EmailAddress),
        GetSettingValue(SysInfoUtil.Environment_MachineName),
      };
    }

    new public UserSettings Clone()
    {
      return base.Clone<UserSettings>();
    }
  }
}
