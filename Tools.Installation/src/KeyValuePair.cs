/*
 * Provides a serializable key/value pair stored as XML attributes "key" and "value", used for
 * placeholder values and authentication switches.
 */
using System.Xml.Serialization;

namespace Tools.Installation
{
  public class KeyValuePair
  {
    #region Properties

    [XmlAttribute("key")]
    public string Key { get; set; }

    [XmlAttribute("value")]
    public string Value { get; set; }
    
    #endregion

    #region Constructors

    /// <summary>
    /// XmlSerializer needs a public parameterless constructor to create instances while reading.
    /// </summary>
    public KeyValuePair()
    {
    }

    public KeyValuePair(string key, string value)
    {
      Key = key;
      Value = value;
    }

    #endregion

    #region Methods

    public KeyValuePair Clone()
    {
      return new KeyValuePair
      {
        Key = Key,
        Value = Value
      };
    }

    #endregion
  }
}
