/*
 * Lets the program install, uninstall, start, stop and query the Windows service built from the
 * assembly that contains Service1. IsInstalled is the shared check: every other method calls it
 * first and returns false, or returns without doing anything, when the service does not exist.
 * Installing and uninstalling run an AssemblyInstaller over Service1's assembly. Starting and
 * stopping go through a ServiceController and wait up to ten seconds for the target state.
 */
using System;
using System.Configuration.Install;
using System.Reflection;
using System.Collections;
using System.ServiceProcess;
 
// процедура установки и запуска службы
namespace Ups_Service
{
    class MyServiceInstaller
    {
        // функция возвращает значение, показывающее, установлена ли служба
        public static bool IsInstalled(string serviseName)
        {
            // Reading Status queries the service control manager. Any exception, for example when
            // no service has this name, is taken to mean the service is not installed.
            using (ServiceController controller = new ServiceController(serviseName))
            {
                try
                {
                    ServiceControllerStatus status = controller.Status;
                }
                catch
                {
                    return false;
                }
                
                return true;
            }
        }
 
        // процедура возвращает значение, показывающее, работает ли служба
        public static bool IsRunning(string serviceName)
        {
            using (ServiceController controller = new ServiceController(serviceName))
            {
                // IsInstalled opens its own controller, so this one is only used for the status
                // read below. Pending states such as StartPending count as not running here, while
                // IsNotStopped counts them as not stopped.
                if (!IsInstalled(serviceName))
                    return false;
                return (controller.Status == ServiceControllerStatus.Running);
            }
        }

        public static bool IsNotStopped(string serviceName)
        {
            using (ServiceController controller = new ServiceController(serviceName))
            {
                if (!IsInstalled(serviceName))
                    return false;
                return (controller.Status != ServiceControllerStatus.Stopped);
            }
        }
 
        public static AssemblyInstaller GetInstaller()
        {
            // The null argument passes no command-line options to the assembly's installers, and
            // UseNewContext gives each run a fresh install context.
            AssemblyInstaller installer = new AssemblyInstaller(typeof(Service1).Assembly, null);
            installer.UseNewContext = true;
            return installer;
        }
  
        public static void InstallService(string serviceName)
        {
            if (IsInstalled(serviceName))
                return;
            try
            {            
                using(AssemblyInstaller installer = GetInstaller())
                {
                    // Install fills this dictionary and Commit and Rollback read it, so the same
                    // instance must be passed to each call.
                    IDictionary state = new Hashtable();
                    try
                    {
                        installer.Install(state);
                        installer.Commit(state);
                    }
                    catch
                    {
                        // Errors from Rollback are swallowed so that the bare throw below rethrows
                        // the original Install or Commit failure.
                        try
                        {
                            installer.Rollback(state);
                        }
                        catch { }
                        throw;
                    }
                }
            }
            catch
            {
                throw;
            }
        }
 
        public static void UninstallService(string serviceName)
        {
            if (!IsInstalled(serviceName))
                return;
            try
            {
                using (AssemblyInstaller installer = GetInstaller())
                {
                    // Uninstall receives an empty dictionary because no state saved at install
                    // time is available here.
                    IDictionary state = new Hashtable();
                    try
                    {
                        installer.Uninstall(state);
                    }
                    catch
                    {
                        throw;
                    }
                }
            }
            catch
            {
                throw;
            }
        }
        
        public static void StartService(string serviceName)
        {
            if (!IsInstalled(serviceName))
                return;

            using (ServiceController controller = new ServiceController(serviceName))
            {
                try
                {
                    // The service is started only if it is not already Running. WaitForStatus
                    // throws a timeout exception if Running is not reached within 10 seconds, and
                    // the catch passes it on to the caller.
                    if (controller.Status != ServiceControllerStatus.Running)
                    {
                        controller.Start();
                        controller.WaitForStatus(ServiceControllerStatus.Running,
                            TimeSpan.FromSeconds(10));
                    }
                }
                catch
                {
                    throw;
                }
            }
        }
        
        public static void StopService(string serviceName)
        {
            if (!IsInstalled(serviceName))
                return;

            using (ServiceController controller =
                new ServiceController(serviceName))
            {
                try
                {
                    // A service in any state other than Stopped is asked to stop, and the wait
                    // below throws if Stopped is not reached within 10 seconds.
                    if (controller.Status != ServiceControllerStatus.Stopped)
                    {
                        controller.Stop();
                        controller.WaitForStatus(ServiceControllerStatus.Stopped,
                            TimeSpan.FromSeconds(10));
                    }
                }
                catch
                {
                    throw;
                }
            }
        }
    }
}
