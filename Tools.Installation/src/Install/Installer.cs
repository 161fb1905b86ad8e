/*
 * Base for installers run by the .NET installer framework. Before it installs, it locates an
 * installation file next to the "Setup" path and selects the InstallConfiguration whose key
 * matches InstallKey. It lets that configuration set up IIS and the app config, and only then lets
 * the base class run its child installers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using Tools.Utilities.Util;

namespace Tools.Installation.Install
{
  public abstract class Installer : System.Configuration.Install.Installer
  {
    #region Fields

    private IContainer components;

    private InstallConfiguration installConfiguration;

    #endregion

    #region Constructors

    public Installer()
    {
      InitializeComponent();
    }

    #endregion

    #region Properties

    protected abstract string ConfigPath { get; }

    /// <summary>
    /// Returning null, the default, turns off configuration lookup, so InstallConfiguration stays
    /// null.
    /// </summary>
    protected virtual string InstallKey { get { return null; } }

    protected InstallConfiguration InstallConfiguration
    {
      // The loaded configuration is cached after the first non-null result. A null result is not
      // cached, so every access looks the files up again.
      get { return installConfiguration = installConfiguration ?? GetInstallConfiguration(); }
    }

    private InstallConfiguration GetInstallConfiguration()
    {
      // Both a non-blank InstallKey and a "Setup" parameter are required; otherwise there is
      // nothing to load.
      if (String.IsNullOrWhiteSpace(InstallKey) || !Context.Parameters.ContainsKey("Setup"))
        return null;
      else
      {
        // INSTALLDIR is the folder one level above ConfigPath. Every installer context parameter
        // is then added on top, so all of them are available as placeholder values.
        var keyVals = new Dictionary<string, object>
        {
          { "INSTALLDIR", PathUtil.GetParentPath(ConfigPath, 1) }
        };
        foreach (string key in Context.Parameters.Keys)
          keyVals[key] = Context.Parameters[key];

        string parentPath = PathUtil.GetParentPath(Context.Parameters["Setup"], 1);
        // A machine-specific file such as "installation - WEB01.config" in the Setup folder takes
        // precedence. The shared installation.config is used only when that file does not exist.
        string path = PathUtil.GetChildPath(parentPath, String.Format("installation - {0}.config", Environment.MachineName));
        if (!File.Exists(path))
          path = PathUtil.GetChildPath(parentPath, "installation.config");

        var installation = SerializerUtil.Deserialize<Installation>(path);
        return installation.GetInstallConfiguration(InstallKey, keyVals);
      }
    }
    #endregion

    #region Methods

    public override void Install(IDictionary stateSaver)
    {
      // Runs only when the "Install" parameter parses as true. Boolean.Parse throws on any other
      // text, for example "yes".
      if (Context.Parameters.ContainsKey("Install") && Boolean.Parse(Context.Parameters["Install"]))
      {
        try
        {
          if (this.InstallConfiguration != null)
            this.InstallConfiguration.Install(this.ConfigPath);
        }
        catch (Exception ex)
        {
          Context.LogMessage(ex.ToString());

          // The full exception is logged first because the wrapping message is generic.
          throw new InstallException("An error occurred during installation", ex);
        }
      }

      // Runs in every case, so child installers still install when the flag is absent or false.
      base.Install(stateSaver);
    }

    #endregion

    #region Dispose

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #endregion

    #region Component Designer generated code

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
    }

    #endregion
  }
}
