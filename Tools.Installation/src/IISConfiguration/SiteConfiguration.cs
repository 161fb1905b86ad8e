/*
 * Describes an IIS site and creates it through a Microsoft.Web.Administration ServerManager, then
 * adds its applications. CreateSite reuses a matching site or adds a new one, choosing the
 * Sites.Add overload by whether a port is set. Each ApplicationConfiguration then receives the
 * same ServerManager and site.
 */
using Microsoft.Web.Administration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Tools.Utilities;

namespace Tools.Installation.IISConfiguration
{
    public class SiteConfiguration
    {
        public string Name { get; set; }
        public string BindingProtocol { get; set; }
        public string BindingInformation { get; set; }
        public string PhysicalPath { get; set; }
        public int Port { get; set; }
        /// <summary>
        /// CreateSite also uses this to pick the Sites.Add overload: a nonzero Port adds the site
        /// by port, while 0 uses BindingProtocol and BindingInformation.
        /// </summary>
        public bool ShouldSerializePort() => Port != 0;

        [XmlArrayItem("ApplicationConfiguration")]
        public List<ApplicationConfiguration> ApplicationConfigurations { get; set; }

        public Site CreateSite(ServerManager serverManager)
        {
            // Matching ignores case, so "Default" finds a site named "default"; a blank Name takes
            // the server's first site, if any.
            var site = string.IsNullOrWhiteSpace(Name) ? serverManager.Sites.FirstOrDefault() : serverManager.Sites.FirstOrDefault(s => s.Name.Equals(Name, StringComparison.OrdinalIgnoreCase));
            if (site == null)
            {
                if (ShouldSerializePort())
                {
                    site = serverManager.Sites.Add(
                        Name,
                        physicalPath: PhysicalPath,
                        port: Port
                    );
                }
                else
                {
                    site = serverManager.Sites.Add(
                        Name,
                        bindingProtocol: BindingProtocol,
                        bindingInformation: BindingInformation,
                        physicalPath: PhysicalPath
                    );
               }
            }

            // Runs for both found and newly added sites; nothing here commits, so changes persist
            // only once the caller commits the ServerManager.
            ApplicationConfigurations.ForEach(c =>
            {
                c.CreateApplication(serverManager, site);
            });
            return site;
        }

        public SiteConfiguration Clone()
        {
            return new SiteConfiguration
            {
                Name = this.Name,
                BindingProtocol = this.BindingProtocol,
                BindingInformation = this.BindingInformation,
                PhysicalPath = this.PhysicalPath,
                Port = this.Port,
                ApplicationConfigurations = this.ApplicationConfigurations?.Select(c => c.Clone()).ToList()
            };
        }
    }
}
