/*
 * Shows a small fixed status window while a background thread installs and starts the service from
 * ups_service.exe in the application folder, then closes the window whatever the outcome; failures
 * only reach the log.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace garmeLin
{
    // Окно запуска: устанавливает и запускает службу, затем закрывается
    public class frmStart : Form
    {
        private const string serviceName = "Ups_Service_1.2";

        public frmStart()
        {
            Text = "Агент ИБП";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(260, 60);
            ControlBox = false;
            Controls.Add(new Label { Text = "Запуск службы...", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // The service calls block, so they run on a background thread to keep the form
            // painted; IsBackground lets the process exit even if they never return.
            Thread thread = new Thread(startService);
            thread.IsBackground = true;
            thread.Start();
        }

        private void startService()
        {
            try
            {
                MyServiceInstaller.InstallService(serviceName, Path.Combine(Application.StartupPath, "ups_service.exe"));
                MyServiceInstaller.StartService(serviceName);
                if (!MyServiceInstaller.IsRunning(serviceName))
                    Log.logError("Служба " + serviceName + " не запущена");
            }
            catch (Exception ex)
            {
                Log.logError("Ошибка запуска службы: " + ex.Message);
            }
            // Close must run on the UI thread, so it is queued with BeginInvoke; it is reached
            // after success, a failed running check or a caught exception alike.
            BeginInvoke(new MethodInvoker(Close));
        }
    }
}
