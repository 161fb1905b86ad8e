/*
 * Data contracts for security: RoleObject links a role id to an object id and type, and
 * ArchiveSecurity holds a list of these under an XML configuration root.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Configuration
{
    [DataContract]
    public class RoleObject
    {
        [DataMember]
        public string RoleId { get; set; }

        [DataMember]
        public string ObjectId { get; set; }

        [DataMember]
        public string ObjectType { get; set; }
    }

    [DataContract]
    [XmlRoot("configuration")]
    public class ArchiveSecurity
    {
        [DataMember]
        public List<RoleObject> RoleObjects { get; set; }

        public ArchiveSecurity Clone()
        {
            return new ArchiveSecurity();
        }
    }
}
