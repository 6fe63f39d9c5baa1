/*
 * Checks that ProjectInstaller holds a process installer first and a service installer second.
 * They must install CalmeFen under LocalSystem with its display name and description, starting
 * automatically.
 */
using System.ServiceProcess;
using Xunit;

namespace CalmeFen
{
    public class ProjectInstallerTests
    {
        [Fact]
        public void InstallsCalmeFenAsDelayedAutomaticLocalSystemService()
        {
            ProjectInstaller _installer = new ProjectInstaller();
            ServiceProcessInstaller _process = Assert.IsType<ServiceProcessInstaller>(_installer.Installers[0]);
            ServiceInstaller _service = Assert.IsType<ServiceInstaller>(_installer.Installers[1]);
            Assert.Equal(ServiceAccount.LocalSystem, _process.Account);
            Assert.Equal("CalmeFen", _service.ServiceName);
            Assert.Equal("OtomatikFatura", _service.DisplayName);
            Assert.Equal("Otomatik E-Fatura", _service.Description);
            Assert.Equal(ServiceStartMode.Automatic, _service.StartType);
            // Delayed start is checked on its own, apart from StartType.
            Assert.True(_service.DelayedAutoStart);
        }
    }
}
