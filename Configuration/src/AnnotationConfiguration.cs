/*
 * Wraps a list of properties; Clone builds a new list of cloned properties, or leaves Properties
 * null when it was null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Configuration
{
    [DataContract]
    public class AnnotationConfiguration
    {
        [DataMember]
        public List<Property> Properties { get; set; }

        public AnnotationConfiguration Clone()
        {
            return new AnnotationConfiguration
            {
                Properties = Properties != null ? Properties.Select(p => p.Clone()).ToList() : null
            };
        }
    }
}
