/*
 * Registers the service with the installer tools: the process runs under LocalSystem, and the
 * service starts automatically with Windows.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

// установщик службы, который находит AssemblyInstaller (ups_service.exe -install / -uninstall)
namespace Ups_Service
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            ServiceProcessInstaller processInstaller = new ServiceProcessInstaller();
            processInstaller.Account = ServiceAccount.LocalSystem;

            ServiceInstaller serviceInstaller = new ServiceInstaller();
            // Uses the same constant that Service1 assigns to ServiceName, so the installed name
            // and the running name cannot diverge.
            serviceInstaller.ServiceName = Service1.servName;
            serviceInstaller.StartType = ServiceStartMode.Automatic;

            Installers.Add(processInstaller);
            Installers.Add(serviceInstaller);
        }
    }
}
