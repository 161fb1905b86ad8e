/*
 * A menu entry with its own settings and nested child menus, so menus form a tree. Clone copies
 * the settings through Clone<T>, then the entry's fields, and then recursively clones every child.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Configuration
{
    [DataContract]
    public class Menu : Configurable
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Icon { get; set; }

        [DataMember]
        public string Caption { get; set; }

        [DataMember]
        public string Url { get; set; }

        [DataMember]
        public string Target { get; set; }

        [DataMember]
        public List<Menu> Menus { get; set; }

        /// <summary>
        /// Setting id usable with this menu's GetSettingValue.
        /// </summary>
        public static readonly string securityAuthorizer = "securityAuthorizer";

        public Menu Clone()
        {
            var m = this.Clone<Menu>();
            m.Id = Id;
            m.Icon = Icon;
            m.Caption = Caption;
            m.Url = Url;
            m.Target = Target;
            m.Menus = Menus != null ? Menus.Select(lm => lm.Clone()).ToList() : null;
            return m;
        }
    }
}
