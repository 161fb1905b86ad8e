/*
 * Root security configuration holding a list of contexts; Clone copies the list deeply through
 * Context.Clone and keeps a null list null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Configuration.Security
{
    [XmlRoot("configuration")]
    public class Security
    {
        public List<Context> Contexts { get; set; }

        public Security Clone() {
            return new Security {
                Contexts = Contexts == null ? null : Contexts.Select(c => c.Clone()).ToList()
            };
        }
    }
}
