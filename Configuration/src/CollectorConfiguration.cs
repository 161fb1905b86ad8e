/*
 * Pairs one hot folder with a client id; Clone clones the hot folder, keeping null as null, and
 * copies the id.
 */
using System.Xml.Serialization;

namespace Configuration
{
    [XmlRoot("configuration")]
    public class CollectorConfiguration
    {
        public HotFolder HotFolder { get; set; }

        public string ClientId { get; set; }

        public CollectorConfiguration Clone()
        {
            return new CollectorConfiguration
            {
                HotFolder = HotFolder?.Clone(),
                ClientId = ClientId
            };
        }
    }
}
