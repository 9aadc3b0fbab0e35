/*
 * Installs, uninstalls, starts and stops a Windows service, and reports its state, through static
 * methods keyed by service name. Whether a service exists is found by reading a ServiceController
 * status. Every other method checks IsInstalled first, so for an absent service it returns quietly
 * or reports false. Installation runs an AssemblyInstaller built from the service executable's
 * path.
 */
using System;
using System.Collections;
using System.Configuration.Install;   //Add Reference->System.Configuration.Install
using System.ServiceProcess;

namespace garmeLin
{
  class MyServiceInstaller
  {
    /// <summary>
    /// Reading Status is the call that queries the service manager; any exception it throws, for an
    /// unknown name or anything else, is taken to mean not installed.
    /// </summary>
    public static bool IsInstalled(string serviseName)
    {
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
    public static bool IsStarting(string serviceName)
    {
      using (ServiceController controller = new ServiceController(serviceName))
      {
        if (!IsInstalled(serviceName)) { return false; }

        return (controller.Status == ServiceControllerStatus.StartPending);
      }
    }
    public static bool IsRunning(string serviceName)
    {
      using (ServiceController controller = new ServiceController(serviceName))
      {
        if (!IsInstalled(serviceName)) { return false; }

        return (controller.Status == ServiceControllerStatus.Running);
      }
    }
    public static AssemblyInstaller GetInstaller(string filename)
    {
      // A null command line passes no installer options, and UseNewContext makes the installer
      // create a new install context for the assembly's installers.
      AssemblyInstaller installer = new AssemblyInstaller(filename, null);
      installer.UseNewContext = true;
      return installer;
    }
    public static void InstallService(string serviceName, string fileName)
    {
      if (IsInstalled(serviceName)) { return; }

      try
      {
        using (AssemblyInstaller installer = GetInstaller(fileName))
        {
          // One dictionary is handed to Install, Commit and Rollback, because the later steps read
          // back what Install recorded in it.
          IDictionary state = new Hashtable();
          try
          {
            installer.Install(state);
            installer.Commit(state);
          }
          catch
          {
            // Rollback errors are swallowed so that the rethrow below raises the original install
            // error instead.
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
    public static void UninstallService(string serviceName, string fileName)
    {
      if (!IsInstalled(serviceName)) { return; }
      try
      {
        using (AssemblyInstaller installer = GetInstaller(fileName))
        {
          IDictionary state = new Hashtable();
          try
          {
            // Unlike installation, there is no rollback here; an uninstall error simply
            // propagates.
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
      if (!IsInstalled(serviceName)) { return; }

      using (ServiceController controller = new ServiceController(serviceName))
      {
        try
        {
          if (controller.Status != ServiceControllerStatus.Running)
          {
            controller.Start();
            // Waits at most 10 seconds; if Running isn't reached by then, WaitForStatus throws a
            // timeout exception that reaches the caller.
            controller.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(10));
          }
        }
        catch { throw; }
      }
    }
    public static void StopService(string serviceName)
    {
      if (!IsInstalled(serviceName)) { return; }

      using (ServiceController controller = new ServiceController(serviceName))
      {
        try
        {
          if (controller.Status != ServiceControllerStatus.Stopped)
          {
            controller.Stop();
            // Same 10-second limit and timeout exception as in StartService.
            controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(10));
          }
        }
        catch { throw; }

      }
    }
  }
}
