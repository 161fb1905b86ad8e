/*
 * Pairs a filter string with logout and support URLs and a list of menus. Clone copies the strings
 * and clones each menu, and the null-conditional operator keeps a null Menus list null instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Configuration {
    [DataContract]
    public class UrlFilter {
        [DataMember]
        public String Filter { get; set; }

        [DataMember]
        public String LogoutUrl { get; set; }

        [DataMember]
        public String SupportUrl { get; set; }

        [DataMember]
        public List<Menu> Menus { get; set; }

        public UrlFilter Clone() {
            return new UrlFilter {
                Filter = Filter,
                LogoutUrl = LogoutUrl,
                SupportUrl = SupportUrl,
                Menus = Menus?.Select(m => m.Clone()).ToList()
            };
        }
    }
}
