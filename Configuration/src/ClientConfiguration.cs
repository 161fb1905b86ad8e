/*
 * Client-side settings and URL filters, with the names of the settings it reads exposed as static
 * strings. Clone copies the inherited settings and then the filters.
 */
using System.Collections.Generic;
using System.Linq;

namespace Configuration
{
    public class ClientConfiguration : Configurable
    {
        public List<UrlFilter> UrlFilters { get; set; }

        public ClientConfiguration Clone()
        {
            var cc = this.Clone<ClientConfiguration>();
            // A null filter list stays null; otherwise each filter is cloned into a new list.
            cc.UrlFilters = UrlFilters?.Select(u => u.Clone()).ToList();
            return cc;
        }

        /// <summary>
        /// Setting ids for GetSettingValue and related calls. They are static readonly fields, not
        /// constants.
        /// </summary>
        public static readonly string dropCount = "dropCount";
        public static readonly string exportSize = "exportSize";
        public static readonly string ntfsSecurity = "ntfsSecurity";
        public static readonly string dist1HostConfig = "dist1HostConfig";
        public static readonly string applicationLogo = "applicationLogo";
        public static readonly string applicationTitle = "applicationTitle";
        public static readonly string applicationProduct = "applicationProduct";
        public static readonly string applicationFavicon = "applicationFavicon";
        public static readonly string applicationStyle = "applicationStyle";
        public static readonly string applicationClient = "applicationClient";
        public static readonly string applicationHideClient = "applicationHideClient";
        public static readonly string applicationHideProduct = "applicationHideProduct";
        public static readonly string applicationHideSupport = "applicationHideSupport";
        public static readonly string applicationHideListEditor = "applicationHideListEditor";

        /// <summary>
        /// Setting ids for two-factor options, looked up like the other settings by exact,
        /// case-sensitive id.
        /// </summary>
        public static readonly string twoFactorIssuer = "twoFactorIssuer";
        public static readonly string twoFactorSecretSalt = "twoFactorSecretSalt";
        public static readonly string twoFactorLifespanDays = "twoFactorLifespanDays";
        public static readonly string twoFactorRequired = "twoFactorRequired";
        public static readonly string twoFactorSuppliers = "twoFactorSuppliers";

        /// <summary>
        /// This field is not readonly, but the interface_ ids below are built from it once during
        /// type initialization, so assigning a new prefix later does not change them. With the
        /// prefix shown, interface_language is "interface_language".
        /// </summary>
        public static string interfaceSettingPrefix = "interface_";
        public static readonly string interface_language = interfaceSettingPrefix + "language";
        public static readonly string interface_dateFormat = interfaceSettingPrefix + "dateFormat";
        public static readonly string interface_timeFormat = interfaceSettingPrefix + "timeFormat";
        public static readonly string interface_timeZone = interfaceSettingPrefix + "timeZone";
        public static readonly string interface_loadPartByPartThreshold = interfaceSettingPrefix + "loadPartByPartThreshold";
        public static readonly string interface_tabSessionCount = interfaceSettingPrefix + "tabSessionCount";
        public static readonly string interface_replaceCurrentTab = interfaceSettingPrefix + "replaceCurrentTab";



    }
}
