/*
 * Holds a configuration profile, serialized with the XML root element configuration, that lists
 * distribution types and looks one up by its numeric Type, filling in any profile-wide settings
 * that the type lacks.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Distribution.Data
{
    using Settings = Configuration.Configurable;

    [DataContract, XmlRoot("configuration")]
    public class DistributionProfile : Settings
    {
        [DataMember]
        public List<DistributionType> DistributionTypes { get; set; }
        public DistributionType GetDistributionType(int type)
        {
            // Returns null when the list is unset or no entry matches; if several entries share a
            // Type, the first in list order wins.
            var distributionType = DistributionTypes != null ? DistributionTypes.FirstOrDefault(t => t.Type == type) : null;
            if (distributionType != null)
            {
                // Profile settings are appended only for Ids the type lacks, so type-level values
                // take precedence. Because the stored entry is changed in place, later calls find
                // those Ids and add nothing more.
                var ids = new HashSet<string>(distributionType.Settings.Select(s => s.Id));
                distributionType.Settings.AddRange(base.Settings.Where(s => !ids.Contains(s.Id)));
            }
            return distributionType;
        }
    }
}
