/*
 * Holds the settings for one IIS application under a site and creates it through the same
 * ServerManager that created the pools. Authentication switches are written to applicationHost
 * configuration in that same pass. The caller commits everything at the end.
 */
using Microsoft.Web.Administration;
using System.Linq;
using System.Xml.Serialization;
using Tools.Utilities.Util;

namespace Tools.Installation.IISConfiguration
{
  public class ApplicationConfiguration
  {
    #region Properties

    public string Path { get; set; }

    public string PhysicalPath { get; set; }

    public string ApplicationPoolName { get; set; }

    [XmlArrayItem("KeyValue")]
    public System.Collections.Generic.List<KeyValuePair> Authentications { get; set; }

    #endregion

    #region Methods

    /// <summary>
    /// Returns an existing application with the same path, ignoring case, without changing it.
    /// Otherwise the application is created; the caller commits it.
    /// </summary>
    public Application CreateApplication(ServerManager serverManager, Site site)
    {
      // Path is compared ignoring case, for example "/API" matches an existing "/api".
      Application application = site.Applications.Where(a => a.Path.Equals(Path, System.StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
      if (application != null)
        return application;

      application = site.Applications.Add(Path, PhysicalPath);
      // Authentication settings are applied only when a pool name is set; with a blank
      // ApplicationPoolName the Authentications list is skipped entirely.
      if (!System.String.IsNullOrWhiteSpace(ApplicationPoolName))
      {
        application.ApplicationPoolName = ApplicationPoolName;
        if (Authentications != null)
        {
          // Builds the location path that applicationHost sections are keyed by. For example, site
          // "Shop" and application path "/api" give "Shop/api".
          string applicationPath = site.Name + application.Path;
          Configuration config = serverManager.GetApplicationHostConfiguration();
          Authentications.ForEach(a =>
          {
            // Each Key names an authentication section under
            // system.webServer/security/authentication. Boolean.Parse throws a FormatException
            // unless Value is "true" or "false", in any case.
            ConfigurationSection section = config.GetSection("system.webServer/security/authentication/" + a.Key, applicationPath);
            if (section != null)
              section["enabled"] = System.Boolean.Parse(a.Value);
          });
        }
      }

      return application;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Deep copy: each KeyValuePair is cloned, so later placeholder replacement on the copy leaves
    /// the original list unchanged.
    /// </summary>
    public ApplicationConfiguration Clone()
    {
      return new ApplicationConfiguration
      {
        Path = Path,
        PhysicalPath = PhysicalPath,
        ApplicationPoolName = ApplicationPoolName,
        Authentications = Authentications != null ? Authentications.Select(a => a.Clone()).ToList() : null
      };
    }

    #endregion
  }
}
