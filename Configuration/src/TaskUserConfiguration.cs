/*
 * User-side task configuration holding a choice id and a list of properties. Clone copies the id
 * and gives the copy new Property instances, so changes to them leave the source untouched; a null
 * list stays null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Configuration {
    [DataContract]
    [XmlRoot("configuration")]
    public class TaskUserConfiguration {
        [DataMember]
        public String ChoiceId { get; set; }

        [DataMember]
        public List<Property> Properties { get; set; }

        public TaskUserConfiguration Clone() {
            return new TaskUserConfiguration {
                ChoiceId = ChoiceId,
                Properties = Properties == null ? null : Properties.Select(p => p.Clone()).ToList()
            };
        }
    }
}
