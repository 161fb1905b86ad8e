/*
 * Installs a Windows service whose name and account come from installer parameters or the selected
 * ServiceConfiguration. A service that already exists is first uninstalled through the same
 * assembly's installers, then installed again. It is restarted afterward if it had been running. A
 * named instance gets its own service name, such as "Worker (B)", and a command line that carries
 * the instance.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Linq;
using Tools.Utilities.Util;
using Tools.Installation.ServiceConfiguration;
using System.Reflection;

namespace Tools.Installation.Install
{
  public abstract class ServiceInstaller : Installer
  {
    #region Fields

    /// <summary>
    /// Created anew by InitializeInstaller on every install or uninstall pass and added to
    /// Installers, so base.Install and base.Uninstall act on them.
    /// </summary>
    private System.ServiceProcess.ServiceInstaller serviceInstaller;

    private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller;

    private System.ComponentModel.IContainer components;

    #endregion

    #region Constructors

    public ServiceInstaller()
    {
      InitializeComponent();
    }

    #endregion

    #region Properties

    protected abstract string DefaultService { get; }

    #endregion

    #region Methods

    /// <summary>
    /// Returns null when no installed service has this name; the comparison ignores case.
    /// </summary>
    private static ServiceController GetServiceController(string service)
    {
      return ServiceController.GetServices()
        .Where(c => c.ServiceName.Equals(service, StringComparison.OrdinalIgnoreCase))
        .FirstOrDefault();
    }

    /// <summary>
    /// Pending states are given up to 99 seconds to settle. A timeout is swallowed and the current
    /// Status decides the result, so a service still starting counts as not running.
    /// </summary>
    private static bool IsServiceRunning(ServiceController serviceController)
    {
      try
      {
        switch (serviceController.Status)
        {
          case ServiceControllerStatus.StartPending:
          case ServiceControllerStatus.ContinuePending:
            serviceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(99));
            break;
          case ServiceControllerStatus.StopPending:
            serviceController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(99));
            break;
        }
      }
      catch (System.ServiceProcess.TimeoutException)
      {
      }
      return serviceController.Status == ServiceControllerStatus.Running;
    }

    /// <summary>
    /// Waits up to 99 seconds for the stop. A TimeoutException here is not caught.
    /// </summary>
    private static void StopService(ServiceController serviceController)
    {
      if (IsServiceRunning(serviceController))
      {
        serviceController.Stop();
        serviceController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(99));
      }
    }

    private void InitializeInstaller(string service, string description)
    {
      serviceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
      // Null credentials here are placeholders; Install sets the account and credentials before
      // base.Install runs.
      serviceProcessInstaller.Username = null;
      serviceProcessInstaller.Password = null;
      serviceInstaller = new System.ServiceProcess.ServiceInstaller();
      serviceInstaller.ServiceName = service;

      if (!String.IsNullOrWhiteSpace(description))
        serviceInstaller.Description = description;

      this.Installers.AddRange(new System.Configuration.Install.Installer[] { serviceProcessInstaller, serviceInstaller });
    }

    private string GetInstance()
    {
      string instance = Context.Parameters["Instance"];
      // The instance "Default", in any case, counts as no instance, so the plain service name is
      // used.
      if (!String.Equals(instance, "Default", StringComparison.OrdinalIgnoreCase))
        return instance;
      else
        return null;
    }

    /// <summary>
    /// The "Service" parameter wins over the configuration's Service, and a blank result falls back
    /// to DefaultService. For example, Service "Worker" with Instance "B" gives "Worker (B)", and
    /// with Instance "default" gives "Worker".
    /// </summary>
    private string GetService(ServiceConfiguration.ServiceConfiguration serviceConfiguration = null)
    {
      string service = Context.Parameters["Service"] ?? (serviceConfiguration != null ? serviceConfiguration.Service : null);
      string instance = GetInstance();

      return (String.IsNullOrWhiteSpace(service) ? DefaultService : service)
        + (String.IsNullOrWhiteSpace(instance) ? "" : " (" + instance + ")");
    }

    #endregion
    
    #region Install

    /// <summary>
    /// For a named instance, the assemblypath parameter becomes the service's command line, for
    /// example "\"C:\\svc\\Worker.exe\" -instance \"B\"". This lets the running process tell which
    /// instance it is.
    /// </summary>
    protected override void OnBeforeInstall(IDictionary savedState)
    {
      string instance = GetInstance();
      if (!String.IsNullOrWhiteSpace(instance))
        Context.Parameters["assemblypath"] = "\"" + this.GetType().Assembly.Location + "\" -instance \"" + instance + "\"";

      base.OnBeforeInstall(savedState);
    }

    public override void Install(IDictionary stateSaver)
    {
      bool wasRunning = false;
      string service = null;

      // Like the base class, this work runs only when the "Install" parameter parses as true;
      // base.Install below runs either way.
      if (Context.Parameters.ContainsKey("Install") && Boolean.Parse(Context.Parameters["Install"]))
      {
        try
        {
          // The configuration can be null when no InstallKey or installation file applies;
          // parameters then supply everything.
          ServiceConfiguration.ServiceConfiguration serviceConfiguration = this.InstallConfiguration != null ? this.InstallConfiguration.ServiceConfiguration : null;
          service = GetService(serviceConfiguration);
          using (ServiceController serviceController = GetServiceController(service))
          {
            if (serviceController != null)
            {
              wasRunning = IsServiceRunning(serviceController);
              // An existing service is removed first by running this assembly's installers in
              // uninstall mode. Uninstall=True makes the Uninstall override stop the service
              // before it is deleted. The running state is captured beforehand so it can be
              // restored.
              System.Configuration.Install.ManagedInstallerClass.InstallHelper(new[] { "/u",
                "/Uninstall=" + Boolean.TrueString,
                "/Service=" + (Context.Parameters["Service"] ?? (serviceConfiguration != null ? serviceConfiguration.Service : null)),
                "/Instance=" + GetInstance(),
              this.GetType().Assembly.Location });
            }
          }

          InitializeInstaller(service, Context.Parameters["Description"]);
          // Defaults come from the "User" and "Password" parameters with LocalSystem. When a
          // configuration is present it replaces them: its credentials are used only for a User
          // account and are cleared otherwise.
          var serviceAccount = ServiceAccount.LocalSystem;
          string userName = Context.Parameters["User"];
          string password = Context.Parameters["Password"];
          if (serviceConfiguration != null)
          {
            serviceAccount = serviceConfiguration.ServiceAccount;
            if (serviceAccount != ServiceAccount.User)
            {
              userName = null;
              password = null;
            }
            else
            {
              userName = serviceConfiguration.UserName;
              password = serviceConfiguration.Password;
            }
          }

          Context.LogMessage("Validating User...");
          // Credentials that pass validation always run the service as that user, even if the
          // configured account was not User. Otherwise the configured built-in account is used, or
          // LocalSystem in place of User.
          if (UserValidator.Validate(userName, password))
          {
            Context.LogMessage("User validated successfully.");
            serviceProcessInstaller.Account = ServiceAccount.User;
            serviceProcessInstaller.Username = userName;
            serviceProcessInstaller.Password = password;
          }
          else
          {
            Context.LogMessage("User could not be validated.");
            serviceProcessInstaller.Account = serviceAccount != ServiceAccount.User ? serviceAccount : ServiceAccount.LocalSystem;
            serviceProcessInstaller.Username = null;
            serviceProcessInstaller.Password = null;
          }
        }
        catch (Exception ex)
        {
          Context.LogMessage(ex.ToString());

          throw new InstallException(String.Format("An error occurred during installation of the {0}.",
            service), ex);
        }
      }

      // Runs the process and service installers added by InitializeInstaller and registers the
      // service.
      base.Install(stateSaver);

      // Restores a service that was running before the reinstall; any failure to start is ignored
      // so the install still succeeds.
      if (wasRunning)
      {
        try
        {
          using (var serviceController = new ServiceController(service))
            serviceController.Start();
        }
        catch
        {
        }
      }
    }

    #endregion

    #region Uninstall

    public override void Uninstall(IDictionary savedState)
    {
      // Runs only when "Uninstall" parses as true. That is the flag passed by the reinstall step
      // in Install.
      if (Context.Parameters.ContainsKey("Uninstall") && Boolean.Parse(Context.Parameters["Uninstall"]))
      {
        try
        {
          // No configuration is passed, so the name comes only from the "Service" and "Instance"
          // parameters or DefaultService.
          string service = GetService();
          
          // The installers must be registered before base.Uninstall so that it knows which service
          // to remove.
          InitializeInstaller(service, Context.Parameters["Description"]);

          using (ServiceController serviceController = GetServiceController(service))
          {
            if (serviceController != null)
              StopService(serviceController);
          }

        }
        catch
        {
        }
      }

      base.Uninstall(savedState);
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
