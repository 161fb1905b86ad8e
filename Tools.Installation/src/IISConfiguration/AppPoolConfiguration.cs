/*
 * Holds the settings for one IIS application pool and creates that pool inside a caller-supplied
 * ServerManager. Nothing is written to the server here: the caller decides when to call
 * CommitChanges.
 */
using Microsoft.Web.Administration;
using System;
using System.Linq;

namespace Tools.Installation.IISConfiguration
{
  public class AppPoolConfiguration
  {
    #region Properties

    public string Name { get; set; }
    public bool Enable32BitAppOnWin64 { get; set; }
    public ProcessModelIdentityType IdentityType { get; set; }
    public string UserName { get; set; }
    public string Password { get; set; }
    
    #endregion

    #region Methods

    /// <summary>
    /// An existing pool with the same name, ignoring case, is returned without change. New pools
    /// get fixed defaults; the caller commits them.
    /// </summary>
    public ApplicationPool CreateApplicationPool(ServerManager serverManager)
    {
      // Names are matched with OrdinalIgnoreCase, so "Shop" and "shop" count as the same pool and
      // no duplicate is added.
      ApplicationPool applicationPool = serverManager.ApplicationPools.Where(p =>
        p.Name.Equals(Name, System.StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
      if (applicationPool != null)
        return applicationPool;
      
      // Only newly added pools receive the settings below, so changing a property has no effect on
      // a pool that already exists.
      applicationPool = serverManager.ApplicationPools.Add(Name);

      applicationPool.AutoStart = true;
      applicationPool.Cpu.Action = ProcessorAction.NoAction;
      applicationPool.ManagedPipelineMode = ManagedPipelineMode.Integrated;
      applicationPool.ManagedRuntimeVersion = "v4.0";
      applicationPool.Enable32BitAppOnWin64 = Enable32BitAppOnWin64;
      applicationPool.ProcessModel.IdentityType = IdentityType;
      // A blank UserName leaves the process model's credentials untouched, and Password is then
      // ignored.
      if (!String.IsNullOrWhiteSpace(UserName))
      {
        applicationPool.ProcessModel.UserName = UserName;
        applicationPool.ProcessModel.Password = Password;
      }
      applicationPool.ProcessModel.IdleTimeout = System.TimeSpan.FromMinutes(5);
      applicationPool.ProcessModel.MaxProcesses = 1;

      return applicationPool;
    }

    /// <summary>
    /// Every copied property is a string, bool or enum, so this shallow copy is already independent
    /// of the original.
    /// </summary>
    public AppPoolConfiguration Clone()
    {
      return new AppPoolConfiguration
      {
        Name = Name,
        Enable32BitAppOnWin64 = Enable32BitAppOnWin64,
        IdentityType = IdentityType,
        UserName = UserName,
        Password = Password
      };
    }

    #endregion
  }
}
