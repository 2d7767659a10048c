/*
 * Installer class that the .NET installation tools run because of the RunInstaller attribute; it
 * registers this program as a Windows service under the LocalSystem account.
 */
using System.Configuration.Install;
using System.ServiceProcess;
using com.torratia.logginghandler;

namespace com.torratia.emaillistener
{
  [System.ComponentModel.RunInstaller(true)]
  public class ProjectInstaller : System.Configuration.Install.Installer
  {
    private System.ComponentModel.IContainer components = null;
    private ServiceProcessInstaller serviceProcessInstaller1;
    private ServiceInstaller serviceInstaller1;
  
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    public ProjectInstaller()
    {
     
      serviceProcessInstaller1 = new ServiceProcessInstaller();
      serviceInstaller1 = new ServiceInstaller();
      // 
      // serviceProcessInstaller1
      // 
      serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
      // LocalSystem is a built-in account, so no user name or password is supplied.
      serviceProcessInstaller1.Password = null;
      serviceProcessInstaller1.Username = null;
      // 
      // serviceInstaller1
      // 
      serviceInstaller1.DisplayName = "Email Service";
      // The Service Control Manager identifies the service by ServiceName; DisplayName is only the
      // label shown in the Services console.
      serviceInstaller1.ServiceName = "Email Service";
      Installers.AddRange(new Installer[] { this.serviceProcessInstaller1, 
            this.serviceInstaller1});
    }
  }
}
