/*
 * Models an application configuration file for XmlSerializer: the appSettings and
 * connectionStrings lists and the system.net mail settings, nested down to the SMTP network and
 * pickup directory elements. Each class maps its properties to XML elements or attributes. Each
 * class also has a Clone that builds a new object tree by calling its children's Clone methods, so
 * nested objects are copied rather than shared. A null list or child stays null in the copy
 * instead of becoming empty.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Tools.Installation.AppConfig
{
    public class AppConfig
    {
        /// <summary>
        /// Each list item is written as an add element inside appSettings, matching the
        /// configuration file layout; connectionStrings below is laid out the same way.
        /// </summary>
        [XmlArray("appSettings")]
        [XmlArrayItem("add")]
        public List<KeyValuePair> AppSettings { get; set; }

        [XmlArray("connectionStrings")]
        [XmlArrayItem("add")]
        public List<ConnectionString> ConnectionStrings { get; set; }

        [XmlElement("system.net")]
        public SysDotNet SysDotNet { get; set; }

        /// <summary>
        /// Select and ToList give the copy new list instances filled from each item's Clone, so
        /// adding to or removing from the copy's lists leaves this instance unchanged.
        /// </summary>
        public AppConfig Clone() => new AppConfig
        {
            AppSettings = this.AppSettings?.Select(s => s.Clone()).ToList(),
            ConnectionStrings = this.ConnectionStrings?.Select(s => s.Clone()).ToList(),
            SysDotNet = this.SysDotNet?.Clone()
        };
    }

    public class ConnectionString
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// The underscore keeps the property name apart from the class name, since C# does not let
        /// a member share its enclosing type's name; the XML attribute is still connectionString.
        /// </summary>
        [XmlAttribute("connectionString")]
        public string _ConnectionString { get; set; }

        [XmlAttribute("providerName")]
        public string ProviderName { get; set; }

        public ConnectionString Clone() => new ConnectionString
        {
            Name = this.Name,
            _ConnectionString = this._ConnectionString,
            ProviderName = this.ProviderName
        };
    }

    public class Network
    {
        [XmlAttribute("host")]
        public string Host { get; set; }
        [XmlAttribute("port")]
        public int Port { get; set; }
        /// <summary>
        /// XmlSerializer calls this by naming convention and leaves out the port attribute when
        /// Port is 0, the default value of an int.
        /// </summary>
        public bool ShouldSerializePort() => Port != 0;
        [XmlAttribute("enableSsl")]
        public bool EnableSsl { get; set; }
        [XmlAttribute("userName")]
        public string UserName { get; set; }
        [XmlAttribute("password")]
        public string Password { get; set; }

        public Network Clone() => new Network
        {
            Host = Host,
            Port = Port,
            EnableSsl = EnableSsl,
            UserName = UserName,
            Password = Password
        };
    }

    public class SpecifiedPickupDirectory
    {
        [XmlAttribute("pickupDirectoryLocation")]
        public string PickupDirectoryLocation { get; set; }
        public SpecifiedPickupDirectory Clone() => new SpecifiedPickupDirectory
        {
            PickupDirectoryLocation = this.PickupDirectoryLocation
        };
    }

    public class Smtp
    {
        /// <summary>
        /// The enum is written as its member name, for example Network or SpecifiedPickupDirectory.
        /// </summary>
        [XmlAttribute("deliveryMethod")]
        public System.Net.Mail.SmtpDeliveryMethod DeliveryMethod { get; set; }

        [XmlAttribute("from")]
        public string From { get; set; }

        [XmlElement("network")]
        public Network Network { get; set; }

        [XmlElement("specifiedPickupDirectory")]
        public SpecifiedPickupDirectory SpecifiedPickupDirectory { get; set; }

        public Smtp Clone() => new Smtp
        {
            DeliveryMethod = DeliveryMethod,
            From = From,
            Network = this.Network?.Clone(),
            SpecifiedPickupDirectory = this.SpecifiedPickupDirectory?.Clone()
        };
    }

    public class MailSettings
    {
        [XmlElement("smtp")]
        public Smtp Smtp { get; set; }

        public MailSettings Clone() => new MailSettings
        {
            Smtp = this.Smtp?.Clone()
        };
    }

    public class SysDotNet
    {
        [XmlElement("mailSettings")]
        public MailSettings MailSettings { get; set; }
        public SysDotNet Clone() => new SysDotNet
        {
            MailSettings = this.MailSettings?.Clone()
        };
    }
}
