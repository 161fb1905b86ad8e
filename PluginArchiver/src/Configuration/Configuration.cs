/*
 * Holds process-wide configuration state in static fields and reads settings files through
 * FileChecker instances. OfficeConfiguration<T>.Initialize must run first: it loads appSettings
 * from the given file, formats each path template with sanitized arguments and stores the results.
 * After that, the UplinkSettings, UploadProfiles and UserSettings getters read those paths on each
 * access and keep the last good value when a read fails. Configuration<T>.GetCurrent loads the
 * typed configuration from configurationPath, writes a default from create when nothing loads, and
 * has the instance configure logging and run its one-time initialization.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;

using log4net;
using log4net.Config;

using Tools.Utilities.Checker;
using Tools.Utilities.Util;

namespace PluginArchiver.Configuration
{
    /// <summary>
    /// Instance members hold log settings and the init flag; static members are shared by every
    /// derived configuration type.
    /// </summary>
    public abstract class Configuration
    {
        public static string configPath = null;
        public static Dictionary<string, string> AppSettings = null;

        private string _ConfigEditor = null;
        private string _LogFile = null;
        private string _LogLevel = null;

        protected Configuration() { }

        private static readonly ILog log = LogManager.GetLogger(typeof(Configuration));

        private static IEnumerable<string> ResolveAbsoluteSpecialPaths(IEnumerable<string> configPaths)
            => configPaths.ResolveAbsoluteSpecialPaths();

        /// <summary>
        /// The arguments given to Initialize, kept unsanitized; GetCurrent forwards them to each
        /// configuration instance's Initialize.
        /// </summary>
        public static object[] InitArgs = new object[0];

        /// <summary>
        /// Splits a template on '|' and formats each part with args, so "{0}\a.ini|{1}\b.ini" with
        /// ("x","y") yields "x\a.ini" and "y\b.ini" before ResolveAbsoluteSpecialPaths is applied.
        /// </summary>
        private static IEnumerable<string> GetAllConfigPaths(string path, params object[] args)
            => ResolveAbsoluteSpecialPaths(
                path.Split('|').Select(x => string.Format(x, args))
            );

        public static string rootPath = null;

        public static List<string> uplinkConfigPaths = null;
        private static List<FileChecker> _UplinkConfigFileChecker = null;
        private static UplinkSettings _UplinkSettings = null;

        public static List<string> InitUplinkConfigurationPaths(string path, params object[] args)
            => uplinkConfigPaths = GetAllConfigPaths(path, args).ToList();

        public static UplinkSettings UplinkSettings
        {
            get
            {
                // With no uplink paths no file is read and the cached value is returned as is.
                if (!(uplinkConfigPaths?.Count > 0)) return _UplinkSettings;

                try
                {
                    // Checkers are built once, from the paths present on the first read; a later
                    // InitUplinkConfigurationPaths call does not rebuild them.
                    var chkrs = (_UplinkConfigFileChecker ??= uplinkConfigPaths.Select(pth => new FileChecker(pth)).ToList());

                    // Settings are rebuilt only when some checker's Check returns true; otherwise
                    // the cached object is returned unchanged.
                    if (chkrs.Any(chkr => chkr.Check()))
                    {
                        var uplinkSettings = new UplinkSettings();

                        // Each existing file is applied to one new object in list order, and
                        // missing files are skipped.
                        uplinkConfigPaths.ForEach(uplinkConfigPath =>
                        {
                            if (File.Exists(uplinkConfigPath)) try
                                {
                                    uplinkSettings.Update(uplinkConfigPath);

                                    // The cache is replaced as soon as one file parses, so a parse
                                    // error in one file is logged while the others still apply.
                                    _UplinkSettings = uplinkSettings;
                                }
                                catch (IniParser.Exceptions.ParsingException ex)
                                {
                                    log.Error(string.Format(Messages.UplinkConfigParsingException, uplinkConfigPath), ex);
                                }
                        });
                    }
                }
                catch (Exception ex)
                {
                    // Any other failure abandons this read, logs every path and leaves the
                    // previous value in place.
                    log.Error(string.Format(Messages.FileListUnreadableException, string.Join(Environment.NewLine, uplinkConfigPaths)), ex);
                }

                return _UplinkSettings;
            }
        }

        public static string uploadProfilesPath = null;
        private static FileChecker<List<UploadProfile>> _UploadProfilesChecker = null;
        private static List<UploadProfile> _UploadProfiles = null;
        public static List<UploadProfile> UploadProfiles
        {
            get
            {
                // A blank path skips reading and returns whatever list was cached before.
                if (!string.IsNullOrWhiteSpace(uploadProfilesPath)) try
                    {
                        var chkr = (_UploadProfilesChecker ??= new FileChecker<List<UploadProfile>>(uploadProfilesPath));

                        // The file holds a Configuration_V2.Profiles wrapper, and only its
                        // _Profiles list is kept; on an exception the previous list stays.
                        _UploadProfiles = chkr.Get(fi => fi.Deserialize<Configuration_V2.Profiles<UploadProfile>>()._Profiles);
                    }
                    catch (Exception ex)
                    {
                        log.Error(string.Format(Messages.UploadProfilesConfigParsingException, uploadProfilesPath), ex);
                    }

                return _UploadProfiles;
            }
        }

        public static string userSettingsPath = null;
        private static FileChecker<UserSettings> _UserSettingsChecker = null;
        private static UserSettings _UserSettings = null;
        public static UserSettings UserSettings
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(userSettingsPath)) try
                    {
                        var chkr = (_UserSettingsChecker ??= new FileChecker<UserSettings>(userSettingsPath));

                        // Validate runs inside the reader, so a file that fails validation counts
                        // as a failed read and is logged.
                        _UserSettings = chkr.Get(fi =>
                        {
                            var settings = fi.Deserialize<UserSettings>();

                            settings.Validate();

                            return settings;
                        });
                    }
                    catch (Exception ex)
                    {
                        log.Error(string.Format(Messages.UserSettingsConfigParsingException, userSettingsPath), ex);
                    }

                // When there is no path, or the read failed with nothing cached, a validated
                // default is created and cached instead of returning null.
                if (_UserSettings is not null) return _UserSettings;

                (_UserSettings = new UserSettings()).Validate();

                return _UserSettings;
            }
            set
            {
                // Null is replaced by a default, and the value is validated and cached before the
                // write, so a failed write is logged while the in-memory settings still change.
                _UserSettings = value ?? new UserSettings();
                _UserSettings.Validate();

                if (!string.IsNullOrWhiteSpace(userSettingsPath)) try
                    {
                        var chkr = (_UserSettingsChecker ??= new FileChecker<UserSettings>(userSettingsPath));

                        chkr.Serialize(_UserSettings);
                    }
                    catch (Exception ex)
                    {
                        log.Error(string.Format(Messages.UserSettingsConfigUnwritableRaiseException, userSettingsPath), ex);
                    }
            }
        }

        /// <summary>
        /// Goes through the UserSettings getter, so each access may re-read the settings file.
        /// </summary>
        public static string Language => UserSettings.GetSettingValue(UserSettings.language);

        public static bool ArchiverOptionsEditorEnabled => UserSettings.GetSettingValueOrDefault(UserSettings.archiverOptionsEditorEnabled, false);

        public static string destinationPath = null;

        public static string configurationPath = null;

        public static string InitConfigurationPath(string path, params object[] args)
        {
            // Candidates are tried in order and the first existing file wins; if none exists the
            // last candidate stays set, e.g. "a|b" with neither present leaves "b", where
            // GetCurrent can then write a default.
            foreach (var configurationPath in GetAllConfigPaths(path, args))
            {
                Configuration.configurationPath = configurationPath;

                log.Debug(string.Format(Messages.TryToLoadConfiguration, Configuration.configurationPath));

                if (File.Exists(Configuration.configurationPath)) break;
            }

            return Configuration.configurationPath;
        }

        public string ConfigEditor
        {
            get { return _ConfigEditor; }
            set { _ConfigEditor = value; }
        }

        public static readonly string defaultConfigEditor = "ConfigurationEditor.exe";

        public string LogFile
        {
            get { return _LogFile; }
            set { _LogFile = value; }
        }

        public string LogLevel
        {
            get { return _LogLevel; }
            set { _LogLevel = value; }
        }

        /// <summary>
        /// The lock is per instance and serializes log configuration and initialization on that
        /// object.
        /// </summary>
        private readonly object _lock = new object();

        public void ConfigureLog()
        {
            lock (_lock) LogUtil.Configure(LogFile, LogLevel);
        }

        /// <summary>
        /// Uses a double-checked flag: only the first call on an instance returns true and later
        /// calls return false, so overrides can run their setup once.
        /// </summary>
        public virtual bool Initialize(params object[] args)
        {
            if (initialized) return false;

            lock (_lock)
            {
                if (initialized) return false;

                initialized = true;

                return true;
            }
        }

        protected bool initialized = false;
    }

    /// <summary>
    /// Static fields here exist once per closed type, so each T keeps its own cached instance and
    /// checker.
    /// </summary>
    public abstract class Configuration<T> : Configuration where T : Configuration
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Configuration<T>));

        private static UserSettings _LastUserSettings = null;
        private static FileChecker<T> _Checker = null;
        protected static T current = null;

        /// <summary>
        /// 获取配置信息对象
        /// </summary>
        /// <param name="refresh">应用最新的配置（刷新）</param>
        protected static T GetCurrent(bool refresh, bool initialize, Func<T> create)
        {
            // The refresh path reloads from file; the path without refresh falls back to it when
            // nothing is cached.
            if (refresh)
            {
                // UserSettings change check
                if (Configuration.UserSettings != _LastUserSettings)
                {
                    // reset checker if UserSettings is changed
                    _Checker = null;

                    _LastUserSettings = Configuration.UserSettings;
                }

                // The checker is bound to configurationPath when created and is only recreated
                // after the UserSettings reference changes.
                _Checker ??= new FileChecker<T>(configurationPath);

                var lastCurrent = current;

                current = _Checker.Deserialize<T>(); // Load from ConfigPath

                if (current != null)
                {
                    // The comparison is by reference, so logging is reconfigured only when a
                    // different instance came back.
                    if (current != lastCurrent)
                    {
                        current.ConfigureLog();
                    }

                    if (initialize) current.Initialize(InitArgs);

                    return current;
                }

                // Nothing was loaded, so a default is built by create and saved so that the file
                // exists on the next load.
                current = create();

                try
                {
                    System.IO.Directory.CreateDirectory(Configuration.configurationPath.GetParentPath()); // ensure configuration path exist to make sure serialize successfully

                    _Checker.Serialize(current);
                }
                catch (Exception ex)
                {
                    log.Debug(string.Format(Messages.CreateConfiguration, Configuration.configurationPath), ex);

                    // If the file exists, loading it failed for real, and the exception is
                    // rethrown; otherwise the checker's stored value is cleared and null is
                    // returned.
                    if (File.Exists(Configuration.configurationPath)) throw; // raise if failed to load current configuration from config file

                    _Checker.Set(null, default(T));

                    current = null;
                    return null;
                }

                current.ConfigureLog();
            }

            // Without refresh the cached instance is reused; if none exists this recurses once
            // with refresh true, and that path always returns or throws.
            if (current != null)
            {
                if (initialize) current.Initialize(InitArgs);

                return current;
            }

            return GetCurrent(true, initialize, create);
        }
    }

    /// <summary>
    /// Initialize fills the static paths in a fixed order, and it must run before any getter or
    /// GetCurrent uses them.
    /// </summary>
    public abstract class OfficeConfiguration<T> : Configuration<T> where T : Configuration
    {
        public static void Initialize(string configPath, params object[] args)
        {
            Configuration.configPath = configPath;

            XmlConfigurator.Configure(new FileInfo(configPath));

            InitArgs = args;

            // Indexing this dictionary with a key absent from appSettings throws
            // KeyNotFoundException, so every key read below must be present in the file.
            AppSettings = ConfigurationManager.OpenMappedExeConfiguration(
                new ExeConfigurationFileMap { ExeConfigFilename = configPath },
                ConfigurationUserLevel.None
            ).AppSettings.Settings.Cast<KeyValueConfigurationElement>().ToDictionary(x => x.Key, x => x.Value);

            // Each argument becomes a string with illegal path characters replaced, and null is
            // passed as "*"; InitArgs keeps the originals.
            args = args.Select(arg => PathUtil.ReplaceIllegalCharacters(arg?.ToString() ?? "*")).ToArray();

            rootPath = PathUtil.ResolveSpecialPath(string.Format(AppSettings["rootPath"], args));

            Directory.CreateDirectory(rootPath);

            InitUplinkConfigurationPaths(AppSettings["uplinkConfigPath"], args);

            // Unlike the uplink paths, this template is not split on '|' and yields a single path.
            uploadProfilesPath = AppSettings["uploadProfilesPath"];
            uploadProfilesPath = PathUtil.ResolveSpecialPath(string.Format(uploadProfilesPath, args));

            // Stored raw, without formatting or special-path resolution.
            destinationPath = AppSettings["destinationPath"];

            // Every add-in reads its configuration and user settings paths under these names.
            InitConfigurationPath(AppSettings["configurationPath"], args);

            userSettingsPath = PathUtil.ResolveSpecialPath(string.Format(AppSettings["userSettingsPath"], args));
        }
    }
}
