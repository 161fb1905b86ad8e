/*
 * Empty task configuration; Clone just returns a new instance because there are no fields.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Configuration {
    [DataContract]
    [XmlRoot("configuration")]
    public class TaskConfiguration {
        public TaskConfiguration Clone() {
            return new TaskConfiguration();
        }
    }
}
