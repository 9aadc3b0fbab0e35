/*
 * Замена диспетчера служб Windows и его общей памяти между процессами.
 * В Windows общую память службы (Global\ups_service_file) и мьютекс видит каждый процесс;
 * Mono держит именованные отображения и мьютексы внутри одного процесса. Поэтому этот хост запускает
 * службу так же, как mono-service (ServiceBase.RunService указывает на обратный вызов, Program.Main службы
 * выполняет ServiceBase.Run, обратный вызов вызывает OnStart), затем выполняет Program.Main агента в том же
 * процессе в потоке STA, а когда агент завершается, вызывает OnStop и завершает процесс.
 * Запуск: cd bin && MONO_IOMAP=all UPS_EMULATOR=1 mono ups_host.exe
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

            // ServiceBase.Run вызывает внутренний статический делегат RunService, если он задан (так делает mono-service)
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
