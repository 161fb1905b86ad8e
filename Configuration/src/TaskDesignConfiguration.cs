/*
 * Design-time task configuration: a chosen id, the available choices and a script string. Clone
 * copies both strings and clones each choice into a new list, leaving a null list null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Configuration {
    [DataContract]
    [XmlRoot("configuration")]
    public class TaskDesignConfiguration {
        [DataMember]
        public String ChoiceId { get; set; }

        [DataMember]
        public List<Choice> Choices { get; set; }

        [DataMember]
        public String Script { get; set; }

        public TaskDesignConfiguration Clone() {
            return new TaskDesignConfiguration {
                ChoiceId = ChoiceId,
                Script = Script,
                Choices = Choices == null ? null : Choices.Select(c => c.Clone()).ToList()
            };
        }
    }
}
