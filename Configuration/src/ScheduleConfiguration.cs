/*
 * Empty schedule configuration; Clone returns a fresh instance because there is nothing to copy.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Configuration {
    [DataContract]
    [XmlRoot("configuration")]
    public class ScheduleConfiguration {
        public ScheduleConfiguration Clone() {
            return new ScheduleConfiguration();
        }
    }
}
