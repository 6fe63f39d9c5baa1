using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace CalmeFen
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        /// <summary>
        /// Installs the service as "CalmeFen" under LocalSystem, starting automatically with a
        /// delay after boot.
        /// </summary>
        public ProjectInstaller()
        {
            InitializeComponent();
        }
        public ServiceInstaller serviceInstaller2;

        private void serviceProcessInstaller1_AfterInstall(object sender, InstallEventArgs e)
        {
        }
    }
}
