/*
 * Loads the add-in's settings and its distribution profiles. The static Initialize reads the
 * mapped config file for logging and appSettings and fills shared static paths on Configuration.
 * Create later builds its default profile from those statics, so Initialize must run first. Each
 * DistributorProfile lazily scans its ResourcePath for distribute_*.config files. It deserializes
 * each one through a per-path FileChecker and indexes them by an id taken from the file name.
 */
using log4net.Config;
using PluginArchiver;
using PluginArchiver.Configuration;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Security.Cryptography;
using Distribution.Data;
using Tools.Utilities.Checker;
using Tools.Utilities.Util;

namespace PdfDistributor.Configuration {
  using Configuration = PluginArchiver.Configuration.Configuration;

  public class DistributorProfile : Profile {

    /// <summary>
    /// One FileChecker per file path is created on first use and reused by later calls for the same
    /// path.
    /// </summary>
    private ConcurrentDictionary<string, FileChecker<DistributionProfile>> distributionProfileCheckers = new ConcurrentDictionary<string, FileChecker<DistributionProfile>>();

    private DistributionProfile GetDistributionProfileFromFile(string path) {

      return distributionProfileCheckers.GetOrAdd(path, p => new FileChecker<DistributionProfile>(p))
        .Get(f => {
          // The id is the part of the file name after the first underscore; the distribute_*
          // search pattern guarantees one exists, so index 1 is present.
          var id = PathUtil.GetFile(f.Name, null).Split(new char[] { '_' }, 2)[1];
          var distributionProfile = SerializerUtil.Deserialize<DistributionProfile>(f);
          distributionProfile.SetSettingValue(DistributionType.id, id);
          // The profile is stamped with its id and the folder it was loaded from, so settings it
          // holds can be resolved against that folder.
          distributionProfile.SetSettingValue(DistributionType.rootPath, PathUtil.GetParentPath(f));
          return distributionProfile;
        });
    }

    public string CachePath { get; set; }


    public string ResourcePath { get; set; }

    private Dictionary<string, DistributionProfile> distributionProfiles;

    private Dictionary<string, DistributionProfile> DistributionProfiles {

      get {

        if (distributionProfiles != null) {

          return distributionProfiles;

        }

        // The result is built once and cached. A missing ResourcePath yields an empty dictionary,
        // which is cached too. Two files with the same id make ToDictionary throw.
        return distributionProfiles = !Directory.Exists(ResourcePath) ? new Dictionary<string, DistributionProfile>() : Directory.GetFiles(ResourcePath, "distribute_*.config").Select(p => GetDistributionProfileFromFile(p))
          .ToDictionary(p => p.GetSettingValue(DistributionType.id), p => p);
      }
    }

    public string[] GetDistributionProfileIds() {
      return DistributionProfiles.Keys.ToArray();
    }

    public DistributionProfile GetDistributionProfile(string id) {
      // An unknown id throws KeyNotFoundException rather than returning null.
      return DistributionProfiles[id];
    }
  }

  [XmlRoot("configuration")]
  public class DistributorConfiguration : Configuration<DistributorConfiguration> {

    public static void Initialize(string configPath, params object[] args) {

      Configuration.configPath = configPath;

      // log4net is configured from the same file that holds the appSettings read below.
      XmlConfigurator.Configure(new FileInfo(configPath));

      Configuration.InitArgs = args;

      var appSettingsConfiguration = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = configPath }, ConfigurationUserLevel.None);

      Configuration.AppSettings = appSettingsConfiguration.AppSettings.Settings.OfType<KeyValueConfigurationElement>().ToDictionary(e => e.Key, e => e.Value);

      // Arguments become strings (null gives an empty string) with illegal path characters
      // replaced, because they are formatted into paths as {0}, {1} and so on. The log4net setup
      // above and InitArgs still get the raw values.
      args = args.Select(a => a?.ToString() ?? "").Select(a => PathUtil.ReplaceIllegalCharacters(a)).ToArray();

      // Create copies this value into the default profile, so it must be set before any
      // configuration is built.
      Configuration.destinationPath = Configuration.AppSettings["destinationPath"];

      Configuration.InitConfigurationPath(Configuration.AppSettings["configurationPath"], args);

      Configuration.userSettingsPath = PathUtil.ResolveSpecialPath(string.Format(Configuration.AppSettings["userSettingsPath"], args));
    }

    public List<DistributorProfile> Profiles { get; set; }

    public IEnumerable<DistributorProfile> GetEnabledProfiles(Func<DistributorProfile, bool> filter = null) {
      return Profiles.Where(p => {
        if (!p.Enabled) return false;
        // A null filter accepts every enabled profile.
        return filter?.Invoke(p) ?? true;
      });
    }
    public DistributorProfile GetEnabledProfile(string id) {
      return GetEnabledProfiles().FirstOrDefault(p => p.Id == id);
    }

    public override bool Initialize(params object[] args) {

      // Profiles are initialized only when the base configuration initialized successfully.
      if (base.Initialize(args)) {

        Profiles.ForEach(p => p.Initialize(args));

        return true;
      }
      return false;
    }

    public static DistributorConfiguration Create() {
      return new DistributorConfiguration {
        Profiles = new List<DistributorProfile> {
          new DistributorProfile {
            Id = "Default",
            DestinationPath = Configuration.destinationPath,
            CachePath = Configuration.AppSettings["cachePath"],
            ResourcePath = PathUtil.ResolveSpecialPath(Configuration.AppSettings["resourcePath"]),
            Default = true,
            Enabled = true
          }
        },
        ConfigEditor = Configuration.defaultConfigEditor,
        LogLevel = "DEBUG"
      };
    }

    /// <summary>
    /// Uses the cached current configuration if there is one; otherwise it loads one with refresh
    /// and initialize both on.
    /// </summary>
    public static new DistributorConfiguration Current => Configuration<DistributorConfiguration>.current ?? GetCurrent();

    public static DistributorConfiguration GetCurrent(bool refresh = true, bool initialize = true) {

      // Create is passed to the base overload as the factory for a default configuration.
      return GetCurrent(refresh, initialize, Create);
    }
  }
}
