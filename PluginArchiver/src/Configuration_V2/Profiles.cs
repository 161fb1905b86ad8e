/*
 * Wraps a typed profile list so XML writes it as Profile elements under Profiles.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PluginArchiver.Configuration_V2
{
  [XmlRoot("Profiles")]
  public class Profiles<T> where T : Profile
  {
    [XmlElement("Profile")]
    public List<T> _Profiles { get; set; }
  }
}
