// Plain stand-in for IIS's Microsoft.Web.Administration, which no registry here serves. It keeps
// application pools, sites with their applications and the settings set through
// GetApplicationHostConfiguration in one XML file: the path in the environment variable
// IIS_STANDIN_CONFIG, or iis-standin.xml in the temp folder. A new ServerManager reads the file and
// CommitChanges writes it; as in IIS, the ServerManager's collections are read-only after that
// (a new ServerManager is needed to change more). Only the types and members that
// Tools.Installation calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
  public enum ProcessorAction
  {
    /// <summary>
    /// This stub defines only NoAction, whereas IIS's ProcessorAction also has KillW3wp, Throttle
    /// and ThrottleUnderLoad.
    /// </summary>
    NoAction
  }

  public enum ManagedPipelineMode
  {
    /// <summary>
    /// This stub defines only Integrated, whereas IIS also has Classic. Here Read's Enum.Parse
    /// throws ArgumentException for a file naming any other mode.
    /// </summary>
    Integrated
  }

  // Read from installation files by name, so it has the identities such a file can name.
  public enum ProcessModelIdentityType
  {
    LocalSystem,
    LocalService,
    NetworkService,
    SpecificUser,
    ApplicationPoolIdentity
  }

  public class ApplicationPoolCpu
  {
    public ProcessorAction Action { get; set; }
  }

  public class ApplicationPoolProcessModel
  {
    public ProcessModelIdentityType IdentityType { get; set; }
    public string UserName { get; set; }
    public string Password { get; set; }
    public TimeSpan IdleTimeout { get; set; }
    public long MaxProcesses { get; set; }
  }

  public class ApplicationPool
  {
    /// <summary>
    /// A new pool here starts with the type defaults: AutoStart false, a zero IdleTimeout,
    /// MaxProcesses 0, identity LocalSystem and no runtime version. In IIS a new pool takes the
    /// server's defaults instead, such as AutoStart true, a 20-minute IdleTimeout, one process and
    /// ApplicationPoolIdentity.
    /// </summary>
    internal ApplicationPool(string name)
    {
      Name = name;
      Cpu = new ApplicationPoolCpu();
      ProcessModel = new ApplicationPoolProcessModel();
    }

    public string Name { get; private set; }
    public bool AutoStart { get; set; }
    public ApplicationPoolCpu Cpu { get; private set; }
    public ManagedPipelineMode ManagedPipelineMode { get; set; }
    public string ManagedRuntimeVersion { get; set; }
    public bool Enable32BitAppOnWin64 { get; set; }
    public ApplicationPoolProcessModel ProcessModel { get; private set; }
  }

  public class ApplicationPoolCollection : IEnumerable<ApplicationPool>
  {
    private readonly List<ApplicationPool> pools = new List<ApplicationPool>();
    internal ServerManager Owner;

    public ApplicationPool Add(string name)
    {
      Owner.CheckWritable();
      var pool = new ApplicationPool(name);
      pools.Add(pool);
      return pool;
    }

    public IEnumerator<ApplicationPool> GetEnumerator() => pools.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public class Application
  {
    internal Application(string path, string physicalPath)
    {
      Path = path;
      PhysicalPath = physicalPath;
    }

    public string Path { get; private set; }
    internal string PhysicalPath { get; private set; }
    public string ApplicationPoolName { get; set; }
  }

  public class ApplicationCollection : IEnumerable<Application>
  {
    private readonly List<Application> applications = new List<Application>();
    internal ServerManager Owner;

    public Application Add(string path, string physicalPath)
    {
      Owner?.CheckWritable();
      var application = new Application(path, physicalPath);
      applications.Add(application);
      return application;
    }

    public IEnumerator<Application> GetEnumerator() => applications.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public class Site
  {
    internal Site(string name, string bindingProtocol, string bindingInformation)
    {
      Name = name;
      BindingProtocol = bindingProtocol;
      BindingInformation = bindingInformation;
      Applications = new ApplicationCollection();
    }

    public string Name { get; private set; }
    internal string BindingProtocol { get; private set; }
    internal string BindingInformation { get; private set; }
    public ApplicationCollection Applications { get; private set; }
  }

  public class SiteCollection : IEnumerable<Site>
  {
    private readonly List<Site> sites = new List<Site>();
    internal ServerManager Owner;

    // A site's root application "/" holds its physical path.
    public Site Add(string name, string bindingProtocol, string bindingInformation, string physicalPath)
    {
      Owner.CheckWritable();
      var site = new Site(name, bindingProtocol, bindingInformation);
      site.Applications.Add("/", physicalPath);
      site.Applications.Owner = Owner;
      sites.Add(site);
      return site;
    }

    internal void AddExisting(Site site)
    {
      site.Applications.Owner = Owner;
      sites.Add(site);
    }

    public Site Add(string name, string physicalPath, int port)
    {
      return Add(name, "http", "*:" + port + ":", physicalPath);
    }

    public IEnumerator<Site> GetEnumerator() => sites.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public class ConfigurationSection
  {
    internal readonly Dictionary<string, object> Attributes = new Dictionary<string, object>();

    public object this[string attributeName]
    {
      get { object value; return Attributes.TryGetValue(attributeName, out value) ? value : null; }
      set { Attributes[attributeName] = value; }
    }
  }

  public class Configuration
  {
    // Keyed by location path, then by section path.
    internal readonly Dictionary<string, Dictionary<string, ConfigurationSection>> Locations =
      new Dictionary<string, Dictionary<string, ConfigurationSection>>(StringComparer.OrdinalIgnoreCase);

    public ConfigurationSection GetSection(string sectionPath, string locationPath)
    {
      Dictionary<string, ConfigurationSection> sections;
      if (!Locations.TryGetValue(locationPath ?? "", out sections))
        Locations[locationPath ?? ""] = sections = new Dictionary<string, ConfigurationSection>(StringComparer.OrdinalIgnoreCase);
      ConfigurationSection section;
      if (!sections.TryGetValue(sectionPath, out section))
        sections[sectionPath] = section = new ConfigurationSection();
      return section;
    }
  }

  public class ServerManager : IDisposable
  {
    private readonly string path;
    private readonly Configuration applicationHostConfiguration = new Configuration();
    private bool committed;

    public ServerManager()
    {
      path = Environment.GetEnvironmentVariable("IIS_STANDIN_CONFIG");
      if (String.IsNullOrWhiteSpace(path))
        path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "iis-standin.xml");
      ApplicationPools = new ApplicationPoolCollection { Owner = this };
      Sites = new SiteCollection { Owner = this };
      if (File.Exists(path))
        Read(XDocument.Load(path).Root);
    }

    public ApplicationPoolCollection ApplicationPools { get; private set; }

    public SiteCollection Sites { get; private set; }

    public Configuration GetApplicationHostConfiguration() => applicationHostConfiguration;

    public void CommitChanges()
    {
      string folder = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path));
      Directory.CreateDirectory(folder);
      new XDocument(Write()).Save(path);
      committed = true;
    }

    internal void CheckWritable()
    {
      if (committed)
        throw new InvalidOperationException("Changes were committed; a new ServerManager is needed to change more.");
    }

    public void Dispose()
    {
    }

    private static string Text(XElement e, string name) => (string)e.Attribute(name);

    private void Read(XElement root)
    {
      foreach (XElement e in root.Elements("applicationPools").Elements("add"))
      {
        ApplicationPool pool = ApplicationPools.Add(Text(e, "name"));
        pool.AutoStart = (bool)e.Attribute("autoStart");
        pool.ManagedPipelineMode = (ManagedPipelineMode)Enum.Parse(typeof(ManagedPipelineMode), Text(e, "managedPipelineMode"));
        pool.ManagedRuntimeVersion = Text(e, "managedRuntimeVersion");
        pool.Enable32BitAppOnWin64 = (bool)e.Attribute("enable32BitAppOnWin64");
        XElement cpu = e.Element("cpu");
        pool.Cpu.Action = (ProcessorAction)Enum.Parse(typeof(ProcessorAction), Text(cpu, "action"));
        XElement processModel = e.Element("processModel");
        pool.ProcessModel.IdentityType = (ProcessModelIdentityType)Enum.Parse(typeof(ProcessModelIdentityType), Text(processModel, "identityType"));
        pool.ProcessModel.UserName = Text(processModel, "userName");
        pool.ProcessModel.Password = Text(processModel, "password");
        pool.ProcessModel.IdleTimeout = (TimeSpan)processModel.Attribute("idleTimeout");
        pool.ProcessModel.MaxProcesses = (long)processModel.Attribute("maxProcesses");
      }

      foreach (XElement e in root.Elements("sites").Elements("site"))
      {
        XElement binding = e.Element("binding");
        var site = new Site(Text(e, "name"), Text(binding, "protocol"), Text(binding, "bindingInformation"));
        foreach (XElement a in e.Elements("application"))
          site.Applications.Add(Text(a, "path"), Text(a, "physicalPath")).ApplicationPoolName = Text(a, "applicationPool");
        Sites.AddExisting(site);
      }

      foreach (XElement l in root.Elements("location"))
        foreach (XElement s in l.Elements("section"))
        {
          ConfigurationSection section = applicationHostConfiguration.GetSection(Text(s, "name"), Text(l, "path"));
          foreach (XElement a in s.Elements("attribute"))
            section[Text(a, "name")] = Text(a, "value");
        }
    }

    private XElement Write()
    {
      return new XElement("iis",
        new XElement("applicationPools", ApplicationPools.Select(p => new XElement("add",
          new XAttribute("name", p.Name),
          new XAttribute("autoStart", p.AutoStart),
          new XAttribute("managedPipelineMode", p.ManagedPipelineMode),
          new XAttribute("managedRuntimeVersion", p.ManagedRuntimeVersion ?? ""),
          new XAttribute("enable32BitAppOnWin64", p.Enable32BitAppOnWin64),
          new XElement("cpu", new XAttribute("action", p.Cpu.Action)),
          new XElement("processModel",
            new XAttribute("identityType", p.ProcessModel.IdentityType),
            p.ProcessModel.UserName != null ? new XAttribute("userName", p.ProcessModel.UserName) : null,
            p.ProcessModel.Password != null ? new XAttribute("password", p.ProcessModel.Password) : null,
            new XAttribute("idleTimeout", p.ProcessModel.IdleTimeout),
            new XAttribute("maxProcesses", p.ProcessModel.MaxProcesses))))),
        new XElement("sites", Sites.Select(s => new XElement("site",
          new XAttribute("name", s.Name ?? ""),
          new XElement("binding",
            new XAttribute("protocol", s.BindingProtocol ?? ""),
            new XAttribute("bindingInformation", s.BindingInformation ?? "")),
          s.Applications.Select(a => new XElement("application",
            new XAttribute("path", a.Path),
            a.PhysicalPath != null ? new XAttribute("physicalPath", a.PhysicalPath) : null,
            a.ApplicationPoolName != null ? new XAttribute("applicationPool", a.ApplicationPoolName) : null))))),
        applicationHostConfiguration.Locations.Select(l => new XElement("location",
          new XAttribute("path", l.Key),
          l.Value.Select(s => new XElement("section",
            new XAttribute("name", s.Key),
            s.Value.Attributes.Select(a => new XElement("attribute",
              new XAttribute("name", a.Key),
              new XAttribute("value", a.Value ?? ""))))))));
    }
  }
}
