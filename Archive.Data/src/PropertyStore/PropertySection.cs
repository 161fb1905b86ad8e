/*
 * Maps an XML element named FennoZo holding Property items to a list and indexes that list by Id;
 * a null list gives an empty dictionary, and among duplicate Ids the first wins.
 */
using Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace Archive.Data.PropertyStore
{
    [XmlRoot("FennoZo")]
    public class PropertySection
    {
        [XmlArrayItem("Property")]
        public List<Property> Properties { get; set; }
        public Dictionary<string, Property> GetPropertyDictionary()
        {
            if (this.Properties == null) return new Dictionary<string, Property>();
            return this.Properties.GroupBy(p => p.Id, (_, g) => g.First()).ToDictionary(g => g.Id);
        }
    }
}
