/*
 * Windows service shell: start runs MainThread.Init and then MainThread.Start, stop calls
 * MainThread.Stop, and the name is the constant the installer also uses.
 */
using System.ServiceProcess;

namespace Ups_Service
{
    public class Service1 : ServiceBase
    {
        public const string servName = "Ups_Service_1.2";

        public Service1()
        {
            ServiceName = servName;
        }

        protected override void OnStart(string[] args)
        {
            MainThread.Init();
            MainThread.Start();
        }

        protected override void OnStop()
        {
            MainThread.Stop();
        }
    }
}
