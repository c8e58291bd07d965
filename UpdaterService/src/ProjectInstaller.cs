/*
 * Registers the updater as an automatically starting Windows service that runs as LocalSystem.
 * InitializeComponent builds the process and service installers and adds both to Installers. The
 * constructor then overwrites the names set there with the ServiceName setting, so the installed
 * name matches the one UpdaterService gives itself. After installation, a WMI call marks the
 * installed service as allowed to interact with the desktop.
 */
using System.Management;
using System.ServiceProcess;

namespace lornelix.Services.UpdateEngine
{
    [System.ComponentModel.RunInstaller(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer
    {
        private ServiceProcessInstaller serviceProcessInstaller;
        private ServiceInstaller serviceInstaller;
        private System.ComponentModel.Container components = null;

        public ProjectInstaller()
        {
            InitializeComponent();
            // Both names come from the same setting that UpdaterService uses for ServiceName and
            // for the Remoting application name, so installation and runtime agree.
            serviceInstaller.DisplayName = LorneLix.Services.UpdateEngine.Properties.Settings.Default.ServiceName;
            serviceInstaller.ServiceName = LorneLix.Services.UpdateEngine.Properties.Settings.Default.ServiceName;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.serviceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller = new System.ServiceProcess.ServiceInstaller();
            // 
            // serviceProcessInstaller
            // 
            this.serviceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller.Password = null;
            this.serviceProcessInstaller.Username = null;
            // 
            // serviceInstaller
            // 
            this.serviceInstaller.DisplayName = "ez2updateAustraliaService";
            this.serviceInstaller.ServiceName = "ez2updateAustraliaService";
            this.serviceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            this.serviceInstaller.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.serviceInstaller1_AfterInstall);
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller,
            this.serviceInstaller});
        }

        private void serviceInstaller1_AfterInstall(object sender, System.Configuration.Install.InstallEventArgs e)
        {
            // make sure the service can interact with desktop
            ConnectionOptions connection = new ConnectionOptions();
            connection.Impersonation = ImpersonationLevel.Impersonate;
            ManagementScope scope = new ManagementScope(@"root\CIMV2", connection);
            scope.Connect();

            // The service is looked up by the name just installed, and Win32_Service.Change is
            // then invoked with only DesktopInteract set.
            ManagementObject service = new ManagementObject(@"Win32_Service.Name='" + this.serviceInstaller.ServiceName + "'");
            // Method args
            ManagementBaseObject methodArgs = service.GetMethodParameters("Change");
            methodArgs["DesktopInteract"] = true;

            // Execute the changes
            ManagementBaseObject output = service.InvokeMethod("Change", methodArgs, null);
        }
    }
}
