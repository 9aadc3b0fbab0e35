/*
 * Stand-in for Windows' service manager and for its shared memory across processes.
 * On Windows the service's shared memory (Global\ups_service_file) and mutex are seen by every
 * process; Mono keeps named maps and mutexes inside one process. So this host starts the service
 * as mono-service does (ServiceBase.RunService set to a callback, the service's Program.Main runs
 * ServiceBase.Run, the callback calls OnStart), then runs the agent's Program.Main in the same
 * process on an STA thread, and when the agent exits calls OnStop and ends the process.
 * Start: cd bin && MONO_IOMAP=all UPS_EMULATOR=1 mono ups_host.exe
 */
using System;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;

namespace UpsHost
{
    static class Program
    {
        private static ServiceBase service;

        static int Main()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;

            // ServiceBase.Run calls the internal static delegate RunService when it is set (mono-service's way)
            Type callbackType = typeof(ServiceBase).GetNestedType("RunServiceCallback", BindingFlags.NonPublic);
            FieldInfo runService = typeof(ServiceBase).GetField("RunService", BindingFlags.Static | BindingFlags.NonPublic);
            runService.SetValue(null, Delegate.CreateDelegate(callbackType, typeof(Program).GetMethod("StartServices", BindingFlags.Static | BindingFlags.NonPublic)));
            runMain(Path.Combine(dir, "ups_service.exe"));
            if (service == null)
            {
                Console.Error.WriteLine("The service registered nothing");
                return 1;
            }

            Thread agent = new Thread(() => runMain(Path.Combine(dir, "ups_agent.exe")));
            agent.SetApartmentState(ApartmentState.STA);
            agent.Start();
            agent.Join();

            call("OnStop");
            Environment.Exit(0);
            return 0;
        }

        private static void StartServices(ServiceBase[] services)
        {
            service = services[0];
            call("OnStart", new object[] { new string[0] });
        }

        private static void call(string method, params object[] args)
        {
            typeof(ServiceBase).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, args);
        }

        private static void runMain(string file)
        {
            Assembly.LoadFrom(file).EntryPoint.Invoke(null, new object[] { new string[0] });
        }
    }
}
