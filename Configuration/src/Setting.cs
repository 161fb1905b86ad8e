/*
 * A named setting written to XML as an element with an id attribute and the value as its text;
 * Clone copies both strings, and ToString prints "id: value".
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Configuration {
    [DataContract]
    public class Setting {
        [DataMember]
        [XmlAttribute("id")]
        public String Id { get; set; }

        [DataMember]
        [XmlText]
        public String Value { get; set; }

        public Setting Clone() {
            return new Setting() {
                Id = Id,
                Value = Value
            };
        }

        public override string ToString() {
            return $"{Id}: {Value}";
        }
    }
}
