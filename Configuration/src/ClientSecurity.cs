/*
 * Wraps a security object under an XML configuration root; Clone delegates to that object's Clone
 * and keeps a null as null.
 */
using System.Xml.Serialization;
using Configuration.Security;

namespace Configuration
{
    [XmlRoot("configuration")]
    public class ClientSecurity
    {
        public Security.Security Security { get; set; }

        public ClientSecurity Clone()
        {
            return new ClientSecurity
            {
                Security = Security?.Clone()
            };
        }
    }
}
