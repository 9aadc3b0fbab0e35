/*
 * Entry point of the desktop agent. With -stop as the first argument it sends a stop command
 * through ServiceAdapter and waits for the reply. Otherwise it refuses a second instance and
 * relaunches itself elevated when not run as administrator. It then resets shared fields in Global
 * and shows a start form followed by the main form. Any exception escaping Main is logged, not
 * shown.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Security.Principal;
using System.Diagnostics;

namespace garmeLin
{
  static class Program
  {
    [STAThread]
    static void Main(string[] args)
    {
      try
      {
        if ((args.Length > 0) && (args[0] == "-stop"))
        {
          doStop();
        }
        else
        {
          // A count above one for processes named ups_agent is checked again after 100 ms; only a
          // repeated hit shows the warning and exits.
          if (Process.GetProcessesByName("ups_agent").Length > 1)
          {
            Thread.Sleep(100);
            if (Process.GetProcessesByName("ups_agent").Length > 1)
            {
              MessageBox.Show("Попытка повторного запуска", "Ошибка программы",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
              Environment.Exit(0);
            }
          }

          WindowsIdentity identity = WindowsIdentity.GetCurrent();
          WindowsPrincipal principal = new WindowsPrincipal(identity);

          if (!principal.IsInRole(WindowsBuiltInRole.Administrator))
          {
            // The runas verb asks for elevation. If the launch is declined or fails, the
            // Win32Exception is ignored, and this unelevated process ends either way because Main
            // has nothing left to run.
            ProcessStartInfo processStartInfo = new ProcessStartInfo();

            processStartInfo.Verb = "runas";
            processStartInfo.FileName = Application.ExecutablePath;

            try
            {
              Process.Start(processStartInfo);
            }
            catch (System.ComponentModel.Win32Exception)
            {
            }
            Application.Exit();
          }
          else
          {
            Global._appPath = Application.StartupPath;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // These flags and parameters are set to fixed defaults before any form opens, so both
            // forms start from them.
            Global.Config.allow_shutdown = "false";
            Global.Config.allow_alarm = "false";
            Global.Config.allow_bypass = "false";

            Global.curParameters.time_restart = 1;
            Global.curParameters.time_sleep = 1;
            Global.curParameters.time_wakeup = 1;
            Global.input_phase = 0;
            Global.output_phase = 0;

            Global.connect = 0;
            Global.paramUpdated = 0;

            // Application.Run blocks until frmStart closes; only then is ServiceAdapter
            // initialised and frmMain shown.
            Application.Run(new frmStart());
            ServiceAdapter.Init();
            Application.Run(new frmMain());
          }
        }
      }
      catch (Exception ex)
      {
        Log.debugError(ex, "Main");
      }
    }
    private static void doStop()
    {
      try
      {
        ServiceAdapter.Init();
        ServiceAdapter.SendSpecial(ServiceAdapter.Commands.Stop);
        // Reads for the Stop reply at most three times, 2 s apart, then waits 3 s more before
        // closing, which is about 9 s in the worst case.
        int attempt = 3;
        ServiceAdapter.Commands type;
        do
        {
          Thread.Sleep(2000);
          string r_msg;
          ServiceAdapter.Read(out type, out r_msg);
          attempt--;
        } while ((type != ServiceAdapter.Commands.Stop) && (attempt > 0));
        Thread.Sleep(3000);
        ServiceAdapter.Close();
      }
      catch (Exception ex)
      {
        Log.debugError(ex, "Ошибка при остановке службы");
      }
    }
  }
}
