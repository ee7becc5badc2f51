/*
 * Installs the event receiver as a Windows service that runs as LocalSystem and starts
 * automatically, under the same name the service uses for itself. Once the install is committed,
 * it tries to start the service and waits up to 30 seconds for it to run.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Obvilix.Console.EventReceiver
{
  [RunInstaller(true)]
  public class ProjectInstaller : Installer
  {
    public ProjectInstaller()
    {
      InitializeComponent();
    }

    // Summary:
    //     Releases the unmanaged resources that are used by the System.Configuration.Install.Installer
    //     and optionally releases the managed resources.
    //
    // Parameters:
    //   disposing:
    //     true to release both managed and unmanaged resources; false to release only
    //     unmanaged resources.
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
      this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
      this.serviceController1 = new System.ServiceProcess.ServiceController();
      // 
      // serviceProcessInstaller1
      // 
      this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
      this.serviceProcessInstaller1.Password = null;
      this.serviceProcessInstaller1.Username = null;
      // 
      // serviceInstaller1
      // 
      this.serviceInstaller1.Description = "Receives Obvilix Core Console 3 events from managed workstations";
      this.serviceInstaller1.ServiceName = "Obvilix Core 3 Event Receiver";
      this.serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
      // 
      // serviceController1
      // 
      this.serviceController1.ServiceName = "Obvilix Core 3 Event Receiver";
      // 
      // ProjectInstaller
      // 
      this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller1,
            this.serviceInstaller1});
    }

    /// <summary>
    /// A failed start (InvalidOperationException) or a wait that times out is ignored, so the
    /// install still commits. serviceController1 is not in Installers and is used only here.
    /// </summary>
    protected override void OnCommitted(IDictionary savedState)
    {
      try
      {
        this.serviceController1.Start();
        // Waits for the service to reach Running, but not longer than the timeout.
        this.serviceController1.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
      }
      catch (InvalidOperationException)
      {
      }
      catch (System.ServiceProcess.TimeoutException)
      {
      }
      base.OnCommitted(savedState);
    }

    private System.ComponentModel.IContainer components;
    private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
    private System.ServiceProcess.ServiceInstaller serviceInstaller1;
    private System.ServiceProcess.ServiceController serviceController1;
  }
}
