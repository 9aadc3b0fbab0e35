using System;
using System.IO;
using System.Reflection;
using System.ServiceProcess;

namespace Ups_Service
{
    public class Service1 : ServiceBase
    {
        public const string servName = "Ups_Service_1.2";

        public Service1()
        {
            ServiceName = servName;
            // mono-service задаёт каталог приложения без завершающего разделителя (Windows его ставит),
            // а служба дописывает к BaseDirectory имена файлов (data.db, ups_service.log, warning*.txt)
            if (!AppDomain.CurrentDomain.BaseDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                PropertyInfo setup = typeof(AppDomain).GetProperty("SetupInformationNoCopy", BindingFlags.NonPublic | BindingFlags.Instance);
                ((AppDomainSetup)setup.GetValue(AppDomain.CurrentDomain)).ApplicationBase += Path.DirectorySeparatorChar;
            }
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
