/*
 * Registers the service with the install tooling so that it runs as LocalSystem and starts
 * automatically at boot. Once the installation commits, the service is started straight away.
 */
namespace Melbevia.Connect.Service
{
  using System.Configuration.Install;
  using System.ServiceProcess;
  using System.ComponentModel;

  [RunInstaller(true)]
  public class ProjectInstaller : Installer
  {
    private System.ComponentModel.IContainer components;
    private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
    private System.ServiceProcess.ServiceInstaller serviceInstaller1;

    public ProjectInstaller()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Committed fires only after the whole install transaction has succeeded, so the service is
    /// already registered when it is started here; the sender is the service installer configured
    /// in InitializeComponent.
    /// </summary>
    private void serviceInstaller1_Committed(object sender, InstallEventArgs e)
    {
      ServiceInstaller serviceInstaller = sender as ServiceInstaller;
      if (serviceInstaller != null)
      {
        using (ServiceController serviceController = new ServiceController(serviceInstaller.ServiceName))
        {
          serviceController.Start();
        }
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
      this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
      // 
      // serviceProcessInstaller1
      // 
      this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
      this.serviceProcessInstaller1.Password = null;
      this.serviceProcessInstaller1.Username = null;
      // 
      // serviceInstaller1
      // 
      this.serviceInstaller1.Description = "Melbevia Connection Services";
      this.serviceInstaller1.DisplayName = "Melbevia Connection Services";
      this.serviceInstaller1.ServiceName = "Melbevia.Connect.Service";
      this.serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
      this.serviceInstaller1.Committed += new System.Configuration.Install.InstallEventHandler(this.serviceInstaller1_Committed);
      // 
      // ProjectInstaller
      // 
      this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller1,
            this.serviceInstaller1});
    }
  }
}
