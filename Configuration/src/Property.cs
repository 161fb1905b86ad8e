/*
 * Stores a property as an id, a type name and its value as text, which are the fields that XML and
 * data-contract serialization write. Reading Value converts ValueString using the type parsed from
 * Type. Setting Value asks PropertyUtil for both the text and its type, so the two fields change
 * together. A missing or unknown Type name counts as PropertyType.none.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Tools.Utilities.Util;

namespace Configuration {
    [DataContract]
    public class Property {
        [DataMember]
        [XmlAttribute("id")]
        public String Id { get; set; }

        [DataMember]
        [XmlAttribute("type")]
        public String Type { get; set; }

        [DataMember]
        [XmlText]
        public String ValueString { get; set; }

        [DataMember]
        [XmlIgnore]
        public Object Value {
            get {
                return PropertyUtil.GetValue(ValueString, GetPropertyType());
            }
            set {
                PropertyType pt;

                ValueString = PropertyUtil.GetStringValue(value, out pt);
                Type = pt.ToString();
            }
        }

        public Property() { }

        public Property(String id, Object value) {
            this.Id = id;
            this.Value = value;
        }

        public Property(KeyValuePair<String, Object> value) : this(value.Key, value.Value) { }

        /// <summary>
        /// The text is converted to a typed value first, and the Value setter then fills
        /// ValueString and Type from that value.
        /// </summary>
        public Property(String id, String value, PropertyType type) : this(id, PropertyUtil.GetValue(value, type)) { }

        public String GetTypeId() { return Type + "_" + Id; }

        public String GetValueString() {
            // Returns null when the type is unknown; a known type with no text returns an empty
            // string.
            return GetPropertyType() == PropertyType.none ? null : ValueString ?? "";
        }

        public PropertyType GetPropertyType() {
            return !Enum.TryParse(Type, out PropertyType type) ? PropertyType.none : type;
        }

        /// <summary>
        /// Copies the raw fields rather than Value, so no conversion runs, and a subclass gets a
        /// new T with these three fields set.
        /// </summary>
        public T Clone<T>() where T : Property, new() {
            return new T() {
                Id = Id,
                Type = Type,
                ValueString = ValueString
            };
        }

        public Property Clone() { return Clone<Property>(); }

        public override string ToString() {
            return $"Id: {Id}, Type: {Type}, ValueString: {ValueString}";
        }
    }
}
