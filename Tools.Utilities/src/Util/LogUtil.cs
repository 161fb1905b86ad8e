using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;

namespace Tools.Utilities.Util
{
    /// <summary>
    /// Utility class for configuring and managing log4net logging framework.
    /// </summary>
    public static class LogUtil
    {
        /// <summary>
        /// Dictionary mapping log level names to their corresponding log4net Level objects.
        /// </summary>
        private static Dictionary<string, Level> logLevels = new Dictionary<string, Level>()
        {
            { "ALL",    Level.All   },
            { "DEBUG",  Level.Debug },
            { "ERROR",  Level.Error },
            { "FATAL",  Level.Fatal },
            { "INFO",   Level.Info  },
            { "OFF",    Level.Off   },
            { "WARN",   Level.Warn  },
        };

        /// <summary>
        /// Stores the current log file path.
        /// </summary>
        private static string logFile = null;

        /// <summary>
        /// Stores the current log level.
        /// </summary>
        private static Level logLevel = null;

        /// <summary>
        /// Initializes the log4net configuration with the specified parameters.
        /// </summary>
        /// <param name="path">The path to the log4net configuration file. If null or empty, it will configure using the default behavior.</param>
        /// <param name="logFile">The path to the log file. If null or empty, it will use the default behavior.</param>
        /// <param name="logLevel">The log level. If null or empty, it will use the default behavior.</param>
        /// <param name="logProperties">Additional log properties.</param>
        /// <param name="args">Arguments for formatting the log file path.</param>
        public static void Initialize(string path = null,
                string logFile = null, string logLevel = null,
                IDictionary<string, object> logProperties = null,
                params object[] args)
        {
            // Global properties are set before configuring, so %property{...} patterns in the
            // config can see them when appenders open their files.
            if (logProperties != null)
                foreach (var prop in logProperties)
                    GlobalContext.Properties[prop.Key] = prop.Value;

            // Without a path, configuration is read from the application config file.
            if (string.IsNullOrWhiteSpace(path)) log4net.Config.XmlConfigurator.Configure();
            else log4net.Config.XmlConfigurator.Configure(new FileInfo(path));

            // Runs after XML configuration so the file and level set here override the configured
            // ones.
            Configure(logFile, logLevel, args);
        }

        /// <summary>
        /// Sets the log file path.
        /// </summary>
        /// <param name="logFile">The path to the log file. If null or empty, it will revert to the previous log file.</param>
        /// <param name="args">Arguments for formatting the log file path.</param>
        public static void SetLogFile(string logFile = null, params object[] args)
        {
            // If logFile is null or empty, revert to the previous log file.
            if (string.IsNullOrWhiteSpace(logFile))
            {
                // If previous log file exists, revert to it.
                if (LogUtil.logFile != null)
                {
                    // Only the first FileAppender in the repository is switched or restored; any
                    // others keep their files.
                    var appender = LogManager.GetRepository().GetAppenders().OfType<FileAppender>().FirstOrDefault();
                    if (appender != null)
                    {
                        // Restores the path saved on the first switch, then clears it so the next
                        // switch saves the current path again.
                        appender.File = LogUtil.logFile;
                        // A new File value takes effect only after ActivateOptions, which closes
                        // and reopens the file.
                        appender.ActivateOptions();
                        LogUtil.logFile = null;
                    }
                }
            }
            else
            {
                // Get the current file appender.
                var appender = LogManager.GetRepository().GetAppenders().OfType<FileAppender>().FirstOrDefault();
                // With no FileAppender configured, the call does nothing and no original path is
                // saved.
                if (appender != null)
                {
                    // Store the current log file.
                    LogUtil.logFile = LogUtil.logFile ?? appender.File;

                    // Format the new log file path.
                    logFile = PathUtil.GetAbsolutePath(
                        PathUtil.GetParentPath(LogUtil.logFile, 1),
                        PathUtil.ResolveSpecialPath(string.Format(logFile, args
                            .Concat(SysInfoUtil.EnvInfoArgs)
                            .Select(a => PathUtil.ReplaceIllegalCharacters(a?.ToString() ?? ""))
                            .ToArray()
                        )));

                    // Update the appender if the log file path has changed.
                    if (appender.File != logFile)
                    {
                        // Skipped when the path is unchanged, so the file is not reopened for
                        // nothing.
                        appender.File = logFile;
                        appender.ActivateOptions();
                    }
                }
            }
        }

        /// <summary>
        /// Sets the log level.
        /// </summary>
        /// <param name="logLevel">The log level. If null, it reverts to the previous log level.</param>
        public static void SetLogLevel(Level logLevel = null)
        {
            // If a new log level is provided, update the logger's log level.
            if (logLevel != null)
            {
                // Comparing Value instead of the Level object treats equal levels with different
                // instances as no change, so the saved level is not taken over.
                if (((Hierarchy)LogManager.GetRepository()).Root.Level.Value != logLevel.Value)
                {
                    // If the current log level is not stored, store it for possible reversal later.
                    LogUtil.logLevel = LogUtil.logLevel ?? ((Hierarchy)LogManager.GetRepository()).Root.Level;

                    // Set the new log level.
                    ((Hierarchy)LogManager.GetRepository()).Root.Level = logLevel;
                    ((Hierarchy)LogManager.GetRepository()).RaiseConfigurationChanged(EventArgs.Empty);
                }
            }
            else
            {
                // If no new log level is provided, and a previous log level exists, revert to it.
                if (LogUtil.logLevel != null)
                {
                    ((Hierarchy)LogManager.GetRepository()).Root.Level = LogUtil.logLevel;
                    ((Hierarchy)LogManager.GetRepository()).RaiseConfigurationChanged(EventArgs.Empty);
                    // Clearing the saved level lets the next change save the root level current at
                    // that point.
                    LogUtil.logLevel = null;
                }
            }
        }

        /// <summary>
        /// Sets the logging level based on the specified logLevel value.
        /// </summary>
        /// <param name="logLevel">The logging level value to set. <b>If null or empty, the previous log level is restored.</b></param>
        public static void SetLogLevel(string logLevel)
        {
            // Names outside the table, such as TRACE, throw KeyNotFoundException. ToUpperInvariant
            // reads the name alike under every culture.
            SetLogLevel(string.IsNullOrWhiteSpace(logLevel) ? null : logLevels[logLevel.ToUpperInvariant()]);
        }

        /// <summary>
        /// Configures logging.
        /// </summary>
        /// <param name="logFile">The path to the log file. If null or empty, it will use the default behavior.</param>
        /// <param name="logLevel">The log level. If null or empty, it will use the default behavior.</param>
        /// <param name="args">Arguments for formatting the log file path.</param>
        public static void Configure(string logFile, string logLevel, params object[] args)
        {
            // The file is switched before the level, so messages logged after the level change go
            // to the new file.
            SetLogFile(logFile, args);
            SetLogLevel(logLevel);
        }
    }
}
