/*
 * Groups the pool and site settings that InstallConfiguration.Install applies together. It is the
 * XML-serializable root of the IIS part of an installation file.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Tools.Installation.IISConfiguration
{
  public class IISConfiguration
  {
    #region Properties

    [XmlArrayItem("AppPoolConfiguration")]
    public List<AppPoolConfiguration> AppPoolConfigurations { get; set; }

    [XmlArrayItem("SiteConfiguration")]
    public List<SiteConfiguration> SiteConfigurations { get; set; }

    #endregion

    #region Methods

    /// <summary>
    /// A null list stays null in the copy rather than becoming empty.
    /// </summary>
    public IISConfiguration Clone()
    {
      return new IISConfiguration
      {
        AppPoolConfigurations = AppPoolConfigurations != null ? AppPoolConfigurations.Select(c => c.Clone()).ToList() : null,
        SiteConfigurations = SiteConfigurations != null ? SiteConfigurations.Select(c => c.Clone()).ToList() : null
      };
    }

    #endregion
  }
}
