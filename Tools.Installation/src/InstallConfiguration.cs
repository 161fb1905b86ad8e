/*
 * Describes one installable unit: service settings, IIS pools and sites, and application config
 * values. Install applies the IIS part through a single ServerManager commit. It then merges
 * appSettings, connectionStrings and SMTP settings into an existing XML config file, saving only
 * when something actually changed. Clone produces a deep copy, so placeholder replacement on the
 * copy leaves the loaded file data untouched.
 */
using System;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Tools.Installation.AppConfig;
using Tools.Installation.IISConfiguration;
using Tools.Installation.ServiceConfiguration;
using Tools.Utilities.Util;

namespace Tools.Installation
{
  public class InstallConfiguration
  {
    #region Properties

    public string Key { get; set; }

    public ServiceConfiguration.ServiceConfiguration ServiceConfiguration { get; set; }

    public IISConfiguration.IISConfiguration IISConfiguration { get; set; }

    /// <summary>
    /// Serialized as an element named "configuration", matching the root of a .NET config file.
    /// </summary>
    [XmlElement("configuration")]
    public AppConfig.AppConfig AppConfig { get; set; }

    #endregion

    #region Methods

    /// <summary>
    /// Creates the web server pools and sites first and commits them together, then edits the
    /// application config file. The config file is edited only when AppConfig is set and
    /// configPath is not blank.
    /// </summary>
    public void Install(string configPath = null)
    {
      if (IISConfiguration != null)
      {
        using (var serverManager = new Microsoft.Web.Administration.ServerManager())
        {
          // Pools are created before sites so that applications added by the sites can name them.
          // One CommitChanges writes all of it together.
          IISConfiguration.AppPoolConfigurations.ForEach(c => c.CreateApplicationPool(serverManager));
          IISConfiguration.SiteConfigurations.ForEach(c => c.CreateSite(serverManager));
          serverManager.CommitChanges();
        }
      }

      if (AppConfig != null && !String.IsNullOrWhiteSpace(configPath))
      {
        XDocument config = FileUtil.TryLoadXDoc(configPath);

        bool hasChanged = false;
        // Writes an attribute only when its current value differs and records the change. Passing
        // null removes the attribute, which is how optional settings such as port are cleared.
        Action<XElement, string, object> setAttributeValue = (e, k, v) =>
        {
          if (!Object.Equals(XUtil.GetAttributeValue(e, k), v))
          {
            e.SetAttributeValue(k, v);
            hasChanged = true;
          }
        };

        // The file must already contain an appSettings element: First throws
        // InvalidOperationException when none exists.
        if (AppConfig.AppSettings.Count > 0)
        {
          XElement appSettings = config.Descendants("appSettings").First();
          AppConfig.AppSettings.ForEach(s =>
          {
            // Entries are matched by exact, case-sensitive key. A missing entry is appended with
            // both key and value.
            XElement add = appSettings.Descendants("add").Where(e => e.Attribute("key").Value == s.Key).FirstOrDefault();
            if (add != null)
              setAttributeValue(add, "value", s.Value);
            else
            {
              appSettings.Add(new XElement("add", new XAttribute("key", s.Key), new XAttribute("value", s.Value)));
              hasChanged = true;
            }
          });
        }

        if (AppConfig.ConnectionStrings.Count > 0)
        {
          XElement connectionStrings = config.Descendants("connectionStrings").First();
          AppConfig.ConnectionStrings.ForEach(s =>
          {
            // Connection strings are matched by name. Both connectionString and providerName are
            // kept in step with the configuration.
            XElement add = connectionStrings.Descendants("add").Where(e => e.Attribute("name").Value == s.Name).FirstOrDefault();
            if (add != null)
            {
              setAttributeValue(add, "connectionString", s._ConnectionString);
              setAttributeValue(add, "providerName", s.ProviderName);
            }
            else
            {
              connectionStrings.Add(new XElement("add",
                new XAttribute("name", s.Name),
                new XAttribute("connectionString", s._ConnectionString),
                new XAttribute("providerName", s.ProviderName)));
              hasChanged = true;
            }
          });
        }

        if (AppConfig.SysDotNet != null
          && AppConfig.SysDotNet.MailSettings != null
          && AppConfig.SysDotNet.MailSettings.Smtp != null)
        {
          // SMTP settings are applied only when the whole SysDotNet, MailSettings and Smtp chain
          // is present. The file must then contain an smtp element.
          XElement smtp = config.Descendants("smtp").First();
          setAttributeValue(smtp, "deliveryMethod", AppConfig.SysDotNet.MailSettings.Smtp.DeliveryMethod);
          setAttributeValue(smtp, "from", AppConfig.SysDotNet.MailSettings.Smtp.From);

          XElement network = smtp.Element("network");
          XElement specifiedPickupDirectory = smtp.Element("specifiedPickupDirectory");

          switch (AppConfig.SysDotNet.MailSettings.Smtp.DeliveryMethod)
          {
            // Network delivery drops any specifiedPickupDirectory element so that only the active
            // method's child remains.
            case System.Net.Mail.SmtpDeliveryMethod.Network:
              if (specifiedPickupDirectory != null)
              {
                specifiedPickupDirectory.Remove();
                hasChanged = true;
              }

              if (network != null)
              {
                setAttributeValue(network, "host", AppConfig.SysDotNet.MailSettings.Smtp.Network.Host);
                // Port is written only when ShouldSerializePort allows it. Otherwise null removes
                // any existing port attribute.
                setAttributeValue(network, "port", AppConfig.SysDotNet.MailSettings.Smtp.Network.ShouldSerializePort() ? AppConfig.SysDotNet.MailSettings.Smtp.Network.Port.ToString() : null);
                // enableSsl is written as "true" only when set. A false value removes the
                // attribute instead of writing "false".
                setAttributeValue(network, "enableSsl", AppConfig.SysDotNet.MailSettings.Smtp.Network.EnableSsl ? Boolean.TrueString.ToLower() : null);
                setAttributeValue(network, "userName", AppConfig.SysDotNet.MailSettings.Smtp.Network.UserName);
                setAttributeValue(network, "password", AppConfig.SysDotNet.MailSettings.Smtp.Network.Password);
              }
              else
              {
                // Null entries in this array are ignored by XElement, so only the settings that
                // are present become attributes.
                smtp.Add(new XElement("network", new[]
                {
                  new XAttribute("host", AppConfig.SysDotNet.MailSettings.Smtp.Network.Host),
                  AppConfig.SysDotNet.MailSettings.Smtp.Network.ShouldSerializePort() ? new XAttribute("port", AppConfig.SysDotNet.MailSettings.Smtp.Network.Port) : null,
                  AppConfig.SysDotNet.MailSettings.Smtp.Network.EnableSsl ? new XAttribute("enableSsl", Boolean.TrueString.ToLower()) : null,
                  AppConfig.SysDotNet.MailSettings.Smtp.Network.UserName != null ? new XAttribute("userName", AppConfig.SysDotNet.MailSettings.Smtp.Network.UserName) : null,
                  AppConfig.SysDotNet.MailSettings.Smtp.Network.Password != null ? new XAttribute("password", AppConfig.SysDotNet.MailSettings.Smtp.Network.Password) : null
                }));
              }
              break;
            case System.Net.Mail.SmtpDeliveryMethod.SpecifiedPickupDirectory:
            // Both pickup methods share this branch: the network element is removed and only the
            // pickup directory is kept.
            case System.Net.Mail.SmtpDeliveryMethod.PickupDirectoryFromIis:
              if (network != null)
              {
                network.Remove();
                hasChanged = true;
              }

              if (specifiedPickupDirectory != null)
              {
                setAttributeValue(specifiedPickupDirectory, "pickupDirectoryLocation", AppConfig.SysDotNet.MailSettings.Smtp.SpecifiedPickupDirectory?.PickupDirectoryLocation);
              }
              else if (AppConfig.SysDotNet.MailSettings.Smtp.SpecifiedPickupDirectory != null)
              {
                // A new pickup element is added only when the configuration provides one.
                smtp.Add(new XElement("specifiedPickupDirectory", new XAttribute("pickupDirectoryLocation", AppConfig.SysDotNet.MailSettings.Smtp.SpecifiedPickupDirectory.PickupDirectoryLocation)));
                hasChanged = true;
              }
              break;
          }
        }

        // An unchanged file is not rewritten.
        if (hasChanged)
          FileUtil.TrySave(config, configPath);
      }
    }

    public InstallConfiguration Clone()
    {
      return new InstallConfiguration
      {
        Key = Key,
        ServiceConfiguration = ServiceConfiguration != null ? ServiceConfiguration.Clone() : null,
        IISConfiguration = IISConfiguration != null ? IISConfiguration.Clone() : null,
        AppConfig = AppConfig != null ? AppConfig.Clone() : null
      };
    }

    #endregion
  }
}
