using System.ServiceProcess;

namespace Tools.Installation.ServiceConfiguration
{
  /// <summary>
  /// Holds the service name, account type and credentials for one service install.
  /// ServiceInstaller.Install reads it, and credentials are used there only when ServiceAccount is
  /// User.
  /// </summary>
  public class ServiceConfiguration
  {
    #region Properties

    public string Service { get; set; }

    public ServiceAccount ServiceAccount { get; set; }

    public string UserName { get; set; }

    public string Password { get; set; }
    
    #endregion

    #region Methods

    /// <summary>
    /// All fields are strings or an enum, so this copy fully detaches from the original.
    /// </summary>
    public ServiceConfiguration Clone()
    {
      return new ServiceConfiguration
      {
        Service = Service,
        ServiceAccount = ServiceAccount,
        UserName = UserName,
        Password = Password
      };
    }

    #endregion
  }
}
