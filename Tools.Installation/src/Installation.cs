/*
 * Represents a whole installation file: shared placeholder values and a list of keyed install
 * configurations. GetInstallConfiguration selects one configuration, copies it and fills in its
 * placeholders, so the deserialized data is reused unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Tools.Installation
{
  [XmlRoot("configuration")]
  public class Installation
  {
    #region Properties

    [XmlArrayItem("KeyValue")]
    public List<KeyValuePair> KeyVals { get; set; }

    public List<InstallConfiguration> InstallConfigurations { get; set; }

    #endregion

    #region Methods

    /// <summary>
    /// Key may list several keys separated by "|"; wrapping both sides in pipes forces whole-key
    /// matches. For example, Key "Web|Service" matches "Service" but not "Serv". The first match
    /// wins. If nothing matches, null is returned.
    /// </summary>
    public InstallConfiguration GetInstallConfiguration(string key, IEnumerable<KeyValuePair<string, object>> keyVals)
    {
      InstallConfiguration installConfiguration = InstallConfigurations.FirstOrDefault(c =>
        ("|" + c.Key + "|").Contains("|" + key + "|"));
      if (installConfiguration != null)
      {
        // The copy is what gets placeholder replacement, so the loaded InstallConfigurations keep
        // their raw values.
        installConfiguration = installConfiguration.Clone();

        if (KeyVals != null)
          keyVals = (keyVals != null ? keyVals.Concat(KeyVals.Select(v => new KeyValuePair<string, object>(v.Key, v.Value))) : KeyVals.Select(v => new KeyValuePair<string, object>(v.Key, v.Value)));

        if (keyVals != null)
          Util.ReplaceKeyValues(installConfiguration, keyVals);
      }
      return installConfiguration;
    }

    #endregion
  }
}
