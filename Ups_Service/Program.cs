/*
 * Picks the program's role from its first command-line argument. With no arguments it runs as the
 * service. With "-install" or "-uninstall" it manages its own registration through
 * MyServiceInstaller and logs any exception instead of letting it escape. Any other argument does
 * nothing.
 */
using System;
using System.ServiceProcess;
using System.Threading;

namespace Ups_Service
{
    static class Program
    {
        static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                // ServiceBase.Run blocks until the service control manager stops the service.
                ServiceBase.Run(new Service1());
            }
            else if (args[0] == "-install")
            {
                try
                {
                    MyServiceInstaller.InstallService(Service1.servName);
                }
                catch (Exception ex)
                {
                    Log.logError(ex, "Ошибка установки службы");
                    return;
                }
            }
            else if (args[0] == "-uninstall")
            {
                try
                {
                    if (MyServiceInstaller.IsRunning(Service1.servName))
                    {
                        MyServiceInstaller.StopService(Service1.servName);
                    }
                    // k limits the poll to 100 one-second checks, about 100 seconds. If the
                    // service is still not stopped, k ends at 0, the failure is logged, and
                    // uninstall is attempted anyway.
                    int k = 100;
                    while (MyServiceInstaller.IsNotStopped(Service1.servName) && k > 0)
                    {
                        Thread.Sleep(1000);
                        k--;
                    }
                    if (k == 0)
                    {
                        Log.logError("Не удалось остановить службу");
                    }
                    MyServiceInstaller.UninstallService(Service1.servName);
                }
                catch (Exception ex)
                {
                    Log.logError(ex, "Ошибка удаления службы");
                    return;
                }
            }
        }
    }
}
