/*
 * Main window of a UPS monitoring agent. The constructor loads an embedded LCD-style font, reads
 * three shutdown/alarm/bypass flags from the SQLite store and initializes ShutdownManager and
 * BatteryTestManager. It subscribes to ShutdownManager's events, starts RemoteShutdowner and
 * starts a background polling thread. Those events arrive in the warning handlers, which marshal
 * onto the UI thread and share a single warnForm, reusing or replacing it by mode. Image buttons
 * switch between three panels (monitor, statistics, event log), recording the choice in
 * cur_menu_item and checking Global.connect to decide what the monitor panel shows. Minimizing
 * hides the window so that it comes back only through the tray icon, and closing can ask for
 * confirmation and send a stop command to the service.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Threading;
using System.Diagnostics;
using garmeLin.Properties;
using garmeLin.Forms;
using SkinFramework;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace garmeLin
{
    public partial class frmMain : Form
    {
        #region Создание и назначение переменных
        private IContainer components;                      // Компоненты формы
        private SkinningManager currentSkin = null;         // Загруженный визуальный скин
        public Thread threadRSSloading = null;              // Поток для загрузки данных RSS
        private Thread _receiveThread;                      // Поток опроса ИБП
        /// <summary>
        /// Holds 100 battery bitmaps in resource order x1 to x100, so index i holds image x(i+1),
        /// and valid indexes run from 0 to 99.
        /// </summary>
        private Bitmap[] _batteryBitmaps = new []{Resources.x1, Resources.x2, Resources.x3, Resources.x4, Resources.x5, Resources.x6, Resources.x7, Resources.x8, Resources.x9, Resources.x10, Resources.x11, Resources.x12, Resources.x13, Resources.x14, Resources.x15, Resources.x16, Resources.x17, Resources.x18, Resources.x19, Resources.x20, Resources.x21, Resources.x22, Resources.x23, Resources.x24, Resources.x25, Resources.x26, Resources.x27, Resources.x28, Resources.x29, Resources.x30, Resources.x31, Resources.x32, Resources.x33, Resources.x34, Resources.x35, Resources.x36, Resources.x37, Resources.x38, Resources.x39, Resources.x40, Resources.x41, Resources.x42, Resources.x43, Resources.x44, Resources.x45, Resources.x46, Resources.x47, Resources.x48, Resources.x49, Resources.x50, Resources.x51, Resources.x52, Resources.x53, Resources.x54, Resources.x55, Resources.x56, Resources.x57, Resources.x58, Resources.x59, Resources.x60, Resources.x61, Resources.x62, Resources.x63, Resources.x64, Resources.x65, Resources.x66, Resources.x67, Resources.x68, Resources.x69, Resources.x70, Resources.x71, Resources.x72, Resources.x73, Resources.x74, Resources.x75, Resources.x76, Resources.x77, Resources.x78, Resources.x79, Resources.x80, Resources.x81, Resources.x82, Resources.x83, Resources.x84, Resources.x85, Resources.x86, Resources.x87, Resources.x88, Resources.x89, Resources.x90, Resources.x91, Resources.x92, Resources.x93, Resources.x94, Resources.x95, Resources.x96, Resources.x97, Resources.x98, Resources.x99, Resources.x100 };
        /// <summary>
        /// Receives the embedded font in LoadFont; Families[0] from this collection becomes
        /// label4's font in the constructor, so the collection must be filled before that line
        /// runs.
        /// </summary>
        private PrivateFontCollection private_fonts = new PrivateFontCollection();
        private IntPtr pFont = IntPtr.Zero;                 // память шрифта, нужна коллекции до закрытия формы
        private bool is_sound;                      // состояние проигрывания звуков
        private string cur_menu_item;               // выбранная в меню страница
        [DllImport("gdi32.dll")]
        private static extern IntPtr AddFontMemResourceEx(IntPtr pbFont, uint cbFont, IntPtr pdv, [In] ref uint pcFonts);
        [DllImport("winmm.dll", EntryPoint = "sndPlaySound")]
        public static extern Int64 PlaySound(string fileName, Int64 flags);
        [DllImport("User32.dll")]
        static extern bool MessageBeep(BeepFlag uType);
        /// <summary>
        /// When true, frmMain_FormClosing skips both confirmation questions so the form can close
        /// without prompting.
        /// </summary>
        private bool isNeedRestart = false;
        private bool writeEvents = false;
        private string _lastModel = string.Empty;
        /// <summary>
        /// The single warning window shared by all ShutdownManager handlers; each handler either
        /// reuses it when its Mode already matches or closes it and creates a new one.
        /// </summary>
        private frmWarning warnForm = null;
        private bool emulateI3;
        private bool emulateO3;
        private string _oldFlags = "";

        private System.Windows.Forms.Timer timerUpdate;
        private NotifyIcon notifyTrayIcon;
        private ContextMenuStrip contextMenuTray;
        private ToolStripSeparator toolStripMenuItem3;
        private ToolStripMenuItem menuItemExit;
        private ImageList imageListMessages;
        private ToolStripMenuItem menuItemOpenAgent;
        private ToolStripMenuItem menuItemAbout;
        private ToolStripSeparator toolStripMenuItem2;
        private SaveFileDialog exportFileDialog;
        private System.Windows.Forms.Timer timerSound;
        private PictureBox pictureBoxMonitor;
        private PictureBox pictureBoxStat;
        private PictureBox pictureBoxLog;
        private PictureBox pictureBoxHelp;
        private PictureBox pictureBoxSite;
        private PictureBox pictureBoxBattery;
        private PictureBox pictureBoxGear;
        private GroupBox groupBoxMonitor;
        private Label label3;
        private Label label12;
        private Label labelInputFrenq;
        private Label labelInputVoltage;
        private GroupBox groupBoxStat;
        private Label label19;
        private Label label20;
        private Label label21;
        private Label label22;
        private Label label23;
        private Label label24;
        private Label labelHighTemperature;
        private Label labelEPO;
        private Label labelLowBatteryVoltage;
        private Label labelOverload;
        private Label labelBatteryMode;
        private Label labelTotalAlarms;
        private PictureBox pictureBoxClearCount;
        private Label labelStartLogDate;
        private GroupBox groupBoxLog;
        private ListView listViewMessages;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader4;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private Label labelChargeBattery;
        private Label labelErrorMsg;
        private PictureBox pictureBoxClearLog;
        private PictureBox pictureBoxExportLog;
        private GroupBox groupBox1;
        private GroupBox groupBox5;
        private Label label1;
        private Label label2;
        private Label labelTemperature;
        private Label labelBatteryVoltageP;
        private GroupBox groupBox4;
        private Label label6;
        private Label label7;
        private Label label10;
        private Label labelCurrent;
        private Label labelPower;
        private Label labelOutputVoltage;
        private Label label8;
        private Label labelOutputFrenq;
        private Label label9;
        private Label label5;
        private Label label4;
        private Label labelWorkMode;
        private PictureBox pictureBoxConnection;
        private PictureBox pictureBoxModel;
        private GroupBox groupBoxMonitor3Ph;
        private GroupBox groupBox3;
        private Label label11;
        private Label label13;
        private Label labelTemperature3Ph;
        private Label labelBatteryVoltageP3Ph;
        private GroupBox groupBox7;
        private Label label30;
        private Label labelInputVoltage3Ph_L2;
        private Label label32;
        private Label labelInputFrequency3Ph;
        private Label label31;
        private Label labelInputLineVoltage3Ph_L2;
        private ToolTip toolTip1;
        private Label label35;
        private Label labelInputVoltage3Ph_L3;
        private Label labelInputVoltage3Ph_L1;
        private Label labelInputLineVoltage3Ph_L3;
        private Label labelInputLineVoltage3Ph_L1;
        private Label label37;
        private GroupBox groupInputBypass3Ph;
        private Label labelInputBypassLineVoltage3Ph_L3;
        private Label labelInputBypassLineVoltage3Ph_L1;
        private Label labelInputBypassVoltage3Ph_L3;
        private Label labelInputBypassVoltage3Ph_L1;
        private Label label40;
        private Label labelInputBypassLineVoltage3Ph_L2;
        private Label label42;
        private Label labelInputBypassVoltage3Ph_L2;
        private Label label44;
        private Label labelInputBypassFrequency3Ph;
        private Label label46;
        private Label label47;
        private GroupBox groupOutput3Ph_3;
        private Label label48;
        private Label labelOutputFrequency3Ph_3;
        private Label label50;
        private Label label51;
        private Label label52;
        private Label labelOutputCurrent3Ph_Sum;
        private Label labelOutputPower3Ph_Avg;
        private Label labelOutputVoltage3Ph_L2;
        private Label labelOutputLineVoltage3Ph_L2;
        private Label label14;
        private Label label17;
        private Label label27;
        private Label label28;
        private Label labelOutputVoltage3Ph_L1;
        private Label labelOutputVoltage3Ph_L3;
        private Label label15;
        private Label labelOutputLineVoltage3Ph_L3;
        private Label labelOutputLineVoltage3Ph_L1;
        private Label label29;
        private Label labelOutputPower3Ph_L2;
        private Label labelOutputCurrent3Ph_L3;
        private Label labelOutputCurrent3Ph_L1;
        private Label labelOutputCurrent3Ph_L2;
        private Label label38;
        private Label labelOutputPower3Ph_L3;
        private Label labelOutputPower3Ph_L1;
        private Label labelGettingDataMsg;
        private System.Windows.Forms.Timer updateView;
        private PictureBox pictureBox1;
        private GroupBox groupOutput3Ph_1;
        private Label label16;
        private Label labelOutputFrequency3Ph;
        private Label label18;
        private Label label25;
        private Label label26;
        private Label labelOutputCurrent3Ph;
        private Label labelOutputPower3Ph;
        private Label labelOutputVoltage3Ph;
        private System.Windows.Forms.Timer timerService;

        #endregion

        public frmMain()
        {
            // The monitor panel is the one made visible below, so the recorded menu selection
            // starts out matching it.
            cur_menu_item = "groupBoxMonitor";

            // Any exception during startup is caught below, logged and followed by
            // Application.Exit, so a partial start does not leave the window running.
            try
            {
                is_sound = false;                               // Выключение звука
                InitializeComponent();
                // Must run before label4's font is set on the next line, because Families[0]
                // exists only after the embedded font has been added to private_fonts.
                LoadFont();
                label4.Font = new Font(private_fonts.Families[0], 16);
                // Compatible (GDI+) text rendering is turned on for label4, the control that uses
                // the memory-loaded font from private_fonts.
                label4.UseCompatibleTextRendering = true;
                labelErrorMsg.Visible = false;              // Отключение сообщения не соединении
                labelGettingDataMsg.Visible = false;        // Отключение сообщения о чтении
                pictureBoxMonitor.Visible = false;          // Отключение кнопки "Монитор"
                pictureBoxMonitor.Enabled = false;
                groupBoxMonitor.Visible = true;              // Включение первого окна
                groupBoxMonitor.Enabled = true;
                groupBoxStat.Visible = false;               // Отключение второго окна
                groupBoxStat.Enabled = false;
                groupBoxLog.Visible = false;                // Отключение третьего окна
                groupBoxLog.Enabled = false;
                pictureBoxGear.Image = Resources._6kn2;            // Нерабочее состояние кнопки настроек

                // The connection has to be opened before the three getConfig calls that copy
                // settings into Global.Config.
                sqliteHelper.Connect();
                Global.Config.allow_shutdown = sqliteHelper.getConfig("allow_shutdown");
                Global.Config.allow_alarm = sqliteHelper.getConfig("allow_alarm");
                Global.Config.allow_bypass = sqliteHelper.getConfig("allow_bypass");

                // Both managers are initialized before handlers are attached to ShutdownManager's
                // events; the attached handlers then drive the warnForm window.
                ShutdownManager.Init();
                BatteryTestManager.Init();
                ShutdownManager.onUpdateMessages += new ShutdownManager.dOnUpdateMessages(updateMessages);      //Регистрация обработчика события onUpdateMessages
                ShutdownManager.onWarning += new ShutdownManager.dOnWarning(showWarningMessageUpd);
                ShutdownManager.onShutdownCancel += new ShutdownManager.dOnShutdownCancel(onShutdownCancel);
                ShutdownManager.onWarningBattery += new ShutdownManager.dOnWarningBattery(onWarningBattery);
                ShutdownManager.onShutdownStop += new ShutdownManager.dOnShutdownCancel(onShutdownStop);

                // A single shared instance is stored in the static RemoteShutdowner.main; its
                // configuration is loaded before Start is called.
                RemoteShutdowner.main = new RemoteShutdowner();
                RemoteShutdowner.main.LoadConfig();
                RemoteShutdowner.main.Start();

                _receiveThread = new Thread(ReceiveThreadFunction);
                // As a background thread, the polling loop does not keep the process alive once
                // the main window has closed.
                _receiveThread.IsBackground = true;
                _receiveThread.Start();

                // Puts the display into its no-data state before the first poll result arrives.
                setNoMode();                                               // Начальная установка переменных для отображения в нерабочем состоянии
                ResetData();
                WindowState = FormWindowState.Normal;
            }
            catch (Exception e)
            {
                // The full exception text goes to the debug log and only the message goes to the
                // user-facing error log, before the application exits.
                Log.debugInfo("App.Main - " + e.ToString());
                Log.logError("Ошибка старта программы: " + e.Message, false);
                Application.Exit();
            }
        }

        /// <summary>
        /// Shows the shutdown countdown with timeleft. An existing undisposed window already in
        /// Warning mode is reused and only updated; a window in any other mode is closed and
        /// replaced.
        /// </summary>
        private void showWarningMessageUpd(int timeleft)
        {
            try
            {
                // Invoke runs the body on the form's UI thread whichever thread raises the event;
                // if the form is already gone, the exception from Invoke lands in the catch and is
                // only logged.
                this.Invoke(new MethodInvoker(delegate()
                {
                    if (warnForm != null && !warnForm.IsDisposed)
                    {
                        // Example: a window currently showing the battery warning has Mode
                        // WarningBattery, so it is closed and a new frmWarning is created before
                        // ShowWarning is called.
                        if (warnForm.Mode != frmWarning.Modes.Warning)
                        {
                            warnForm.Close();
                            warnForm = new frmWarning();
                        }

                    }
                    else
                    {
                        warnForm = new frmWarning();
                    }

                    warnForm.ShowWarning(timeleft);
                }));
            }
            catch (Exception e)
            {
                Log.debugError(e, "showWarningMessageUpd");
            }

        }

        /// <summary>
        /// Same reuse-or-replace pattern as showWarningMessageUpd, keyed on Cancel mode, and ends
        /// by showing the cancellation notice.
        /// </summary>
        private void onShutdownCancel()
        {
            try
            {
                this.Invoke(new MethodInvoker(delegate()
                {
                    if (warnForm != null && !warnForm.IsDisposed)
                    {
                        if (warnForm.Mode != frmWarning.Modes.Cancel)
                        {
                            warnForm.Close();
                            warnForm = new frmWarning();
                        }

                    }
                    else
                    {
                        warnForm = new frmWarning();
                    }

                    warnForm.ShowCancel();
                }));
            }
            catch (Exception e)
            {
                Log.debugError(e, "onShutdownCancel");
            }
        }

        /// <summary>
        /// Same reuse-or-replace pattern, keyed on WarningBattery mode, and ends by showing the
        /// battery warning.
        /// </summary>
        private void onWarningBattery()
        {
            try
            {
                this.Invoke(new MethodInvoker(delegate()
                {
                    if (warnForm != null && !warnForm.IsDisposed)
                    {
                        if (warnForm.Mode != frmWarning.Modes.WarningBattery)
                        {
                            warnForm.Close();
                            warnForm = new frmWarning();
                        }

                    }
                    else
                    {
                        warnForm = new frmWarning();
                    }

                    warnForm.ShowWarningBattery();
                }));
            }
            catch (Exception e)
            {
                Log.debugError(e, "onWarningBattery");
            }
        }

        /// <summary>
        /// Only closes an open warning window and creates none; warnForm keeps pointing at the
        /// closed form, which the other handlers detect through IsDisposed.
        /// </summary>
        private void onShutdownStop()
        {
            try
            {
                this.Invoke(new MethodInvoker(delegate()
                {
                    if (warnForm != null && !warnForm.IsDisposed)
                    {
                        warnForm.Close();
                    }
                }));
            }
            catch (Exception e)
            {
                Log.debugError(e, "onShutdownStop");
            }
        }

        // Загрузка шрифтов для ЖКИ монитора
        private void LoadFont()
        {
            // Manifest resource name, made up of the default namespace and the file name; if it
            // does not match an embedded resource, GetManifestResourceStream returns null.
            string fname = "garmeLin.digifaw.ttf";

            Stream stFont = Assembly.GetExecutingAssembly().GetManifestResourceStream(fname);

            // The font bytes are copied into unmanaged memory held in pFont, because AddMemoryFont
            // takes a pointer and length rather than a managed array.
            pFont = Marshal.AllocCoTaskMem((int)stFont.Length);
            byte[] fBytes = new byte[stFont.Length];
            stFont.Read(fBytes, 0, (int)stFont.Length);
            Marshal.Copy(fBytes, 0, pFont, (int)stFont.Length);

            // Adds the font from the unmanaged copy; the stream is closed afterwards, but pFont is
            // kept for the collection.
            private_fonts.AddMemoryFont(pFont, (int)stFont.Length);
            stFont.Close();
        }

        // Изменение размеров формы
        private void frmMain_Resize(object sender, EventArgs e)
        {
            // Hiding on minimize removes the window from the taskbar; the tray icon's left click
            // or the "Open" menu item shows it again and restores Normal state.
            if (WindowState == FormWindowState.Minimized)
            {
                Hide();
            }
        }

        private void frmMain_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // Both questions are asked only when Global.askOnClose is set, no restart is pending
            // and Windows itself is not shutting down; otherwise the form closes without
            // prompting.
            if (Global.askOnClose && !isNeedRestart && e.CloseReason != CloseReason.WindowsShutDown)
            {
                base.OnClosing(e);
                if (MessageBox.Show("Действительно закрыть программу?", this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No)
                {
                    e.Cancel = true;
                    return;
                }

                // The default button is "No", so the service is stopped only by an explicit "Yes";
                // the 100 ms sleep runs after the stop command is sent and before closing
                // continues.
                if (MessageBox.Show("Остановить службу?", this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                {                    
                        ServiceAdapter.SendSpecial(ServiceAdapter.Commands.Stop);
                        Thread.Sleep(100);                    
                }
            }
        }

        // Закрытие формы
        private void frmMain_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Each cleanup step has its own try block so that a failure in one step does not
            // prevent the following steps from running.
            try
            {
                notifyTrayIcon.Visible = false;          // Очистка пиктограммы в трее
            }
            catch (Exception ex)
            {
                Log.debugInfo("App.FormClosed - " + ex.ToString());
            }
            try
            {
                BatteryTestManager.Stop();
            }
            catch { }

            try
            {
                ShutdownManager.Stop();
            }
            catch {} 
        }

        #region События при работе с меню пиктограммы в трее
        // Двойной щелчок мыши на пиктограмме в трее
        private void notifyTrayIcon_MouseDoubleClick(object sender, MouseEventArgs e)
        {
        }

        // Щелчок мыши на пиктограмме в трее
        private void notifyTrayIcon_MouseClick(object sender, MouseEventArgs e)
        {
            // A left click restores the window, and a right click opens the tray context menu.
            if (e.Button == MouseButtons.Left)
            {
                Show();
                WindowState = FormWindowState.Normal;
            }
            else if (e.Button == MouseButtons.Right)
            {
                contextMenuTray.Show();
            }
        }

        // Выполнение пункта "Открыть" меню пиктограммы в трее
        private void menuItemOpenAgent_Click(object sender, EventArgs e)
        {
            Show();
            WindowState = FormWindowState.Normal;
        }

        // Выполнение пункта "О программе" меню пиктограммы в трее
        private void menuItemAbout_Click(object sender, EventArgs e)
        {
            // The about box is shown modally and then disposed explicitly, because a form closed
            // after ShowDialog is not disposed automatically.
            frmAboutBox aboutForm = new frmAboutBox();
            aboutForm.ShowDialog();
            aboutForm.Dispose();
        }

        // Выполнение пункта "Выход" меню пиктограммы в трее
        private void menuItemExit_Click(object sender, EventArgs e)
        {
            // Goes through frmMain_FormClosing, so the same confirmation questions apply as when
            // closing the window.
            Close();
        }
        #endregion

        #region Панель выбора рабочего окна
        #region Кнопка "Монитор"
        // Нажатие кнопки "Монитор"
        private void pictureBoxMonitor_Click(object sender, EventArgs e)
        {
            // Each panel button sets its own background image, hides itself and shows the other
            // two buttons, so the current panel's button is never clickable.
            BackgroundImage = Resources._001;
            pictureBoxMonitor.Visible = false;              // Скрытие кнопки "Монитор"
            pictureBoxMonitor.Enabled = false;

            pictureBoxStat.Visible = true;                  // Отображение кнопки "Статистика"
            pictureBoxStat.Enabled = true;

            pictureBoxLog.Visible = true;                   // Отображение кнопки "Журнал событий"
            pictureBoxLog.Enabled = true;

            cur_menu_item = "groupBoxMonitor";
            
            groupBoxStat.Visible = false;                  // Скрытие окна статистики
            groupBoxStat.Enabled = false;

            groupBoxLog.Visible = false;                    // Скрытие окна журнала сообщений
            groupBoxLog.Enabled = false;

            // Both monitor layouts (groupBoxMonitor and groupBoxMonitor3Ph) are hidden first;
            // SetGroupBoxMonitorVisible below then decides which one to show again.
            groupBoxMonitor.Enabled = false;
            groupBoxMonitor.Visible = false;
            groupBoxMonitor3Ph.Enabled = false;
            groupBoxMonitor3Ph.Visible = false;

            labelErrorMsg.Visible = false;              // Отключение сообщения не соединении
            labelGettingDataMsg.Visible = false;        // Отключение сообщения о чтении

            // When emulateI3 is set, the monitor is shown before the connection check and
            // regardless of Global.connect, so the status label chosen below can appear alongside
            // it.
            if (emulateI3){
                SetGroupBoxMonitorVisible();
            }
            // Global.connect 0 shows the connection-error label and 1 shows the "reading data"
            // label; any other value shows the monitor panel.
            if (Global.connect == 0)                          // Вывод сообщения о ошибке связи или окна монитора ИБП
                labelErrorMsg.Visible = true;
            else if (Global.connect == 1)
                labelGettingDataMsg.Visible = true;
            else
            {                
                SetGroupBoxMonitorVisible();
            }
        }

        // Перевод кнопки в нажатое состояние
        private void pictureBoxMonitor_MouseDown(object sender, MouseEventArgs e)
        {
            pictureBoxMonitor.Image = Resources._1kn3;

        }

        // Перевод кнопки в ненажатое состояние
        private void pictureBoxMonitor_MouseUp(object sender, MouseEventArgs e)
        {
            // MouseUp always restores the normal image even if the cursor is still over the
            // button; MouseEnter is what sets the hover image.
            pictureBoxMonitor.Image = Resources._1kn1;
        }

        // Перевод кнопки в состояние "выбрана"
        private void pictureBoxMonitor_MouseEnter(object sender, EventArgs e)
        {
            pictureBoxMonitor.Image = Resources._1kn2;
        }

        // Перевод кнопки в состояние "невыбрана"
        private void pictureBoxMonitor_MouseLeave(object sender, EventArgs e)
        {
            pictureBoxMonitor.Image = Resources._1kn1;
        }

        #endregion

        #region Кнопка "Статистика"
        // Нажатие кнопки "Статистика"
        private void pictureBoxStat_Click(object sender, EventArgs e)
        {
            BackgroundImage = Resources._002;
            pictureBoxMonitor.Enabled = true;                 // Отображение кнопки "Монитор"
            pictureBoxMonitor.Visible = true;

            pictureBoxStat.Enabled = false;                   // Удаление кнопки "Статистика"
            pictureBoxStat.Visible = false;

            pictureBoxLog.Enabled = true;                     // Отображение кнопки "Журнал событий"
            pictureBoxLog.Visible = true;

            cur_menu_item = "groupBoxStat";

            groupBoxMonitor.Visible = false;                  // Скрытие окна монитора
            groupBoxMonitor.Enabled = false;
            groupBoxMonitor3Ph.Visible = false;                  // Скрытие окна монитора
            groupBoxMonitor3Ph.Enabled = false;

            labelErrorMsg.Visible = false;              // Отключение сообщения не соединении
            labelGettingDataMsg.Visible = false;        // Отключение сообщения о чтении

            groupBoxLog.Visible = false;                    // Скрытие окна журнала сообщений
            groupBoxLog.Enabled = false;

            groupBoxStat.Visible = true;                    // Вывод окна статистики
            groupBoxStat.Enabled = true;

            // getMinDate is read as a Windows file time (100 ns ticks since 1601). A value of 1000
            // or less is taken to mean that nothing has been logged yet, and today's date is shown
            // instead.
            if (sqliteHelper.getMinDate() > 1000)
            {
                labelStartLogDate.Text = "Отсчет событий начат с " + DateTime.FromFileTime(sqliteHelper.getMinDate()).ToString("dd.MM.yyyy");
            }
            else labelStartLogDate.Text = "Отсчет событий начат с " + DateTime.Now.ToString("dd.MM.yyyy");   

        }

        // Перевод кнопки в нажатое состояние
        private void pictureBoxStat_MouseDown(object sender, MouseEventArgs e)
        {
            pictureBoxStat.Image = Resources._2kn3;

        }

        // Перевод кнопки в ненажатое состояние
        private void pictureBoxStat_MouseUp(object sender, MouseEventArgs e)
        {
            pictureBoxStat.Image = Resources._2kn1;
        }

        // Перевод кнопки в состояние "выбрана"
        private void pictureBoxStat_MouseEnter(object sender, EventArgs e)
        {
            pictureBoxStat.Image = Resources._2kn2;
        }

        // Перевод кнопки в состояние "невыбрана"
        private void pictureBoxStat_MouseLeave(object sender, EventArgs e)
        {
            pictureBoxStat.Image = Resources._2kn1;
        }

        #endregion

        #region Кнопка "Журнал событий"
        // Нажатие кнопки "Журнал событий"
        private void pictureBoxLog_Click(object sender, EventArgs e)
        {
            BackgroundImage = Resources._003;
            pictureBoxMonitor.Enabled = true;                 // Отображение книпки "Монитор"
            pictureBoxMonitor.Visible = true;

            pictureBoxStat.Enabled = true;                    // Отображение кнопки "Статистика"
            pictureBoxStat.Visible = true;

            pictureBoxLog.Enabled = false;                    // Удаление кнопки "Журнал событий"
            pictureBoxLog.Visible = false;

            cur_menu_item = "groupBoxLog";

            groupBoxMonitor.Visible = false;                  // Скрытие окна монитора
            groupBoxMonitor.Enabled = false;
            groupBoxMonitor3Ph.Visible = false;                  // Скрытие окна монитора
            groupBoxMonitor3Ph.Enabled = false;

            labelErrorMsg.Visible = false;              // Отключение сообщения не соединении
            labelGettingDataMsg.Visible = false;        // Отключение сообщения о чтении

            groupBoxStat.Visible = false;                   // Скрытие окна статистики
            groupBoxStat.Enabled = false;

            groupBoxLog.Visible = true;                     // Вывод окна журнала сообщений
            groupBoxLog.Enabled = true;

        }

        // Перевод кнопки в нажатое состояние
        private void pictureBoxLog_MouseDown(object sender, MouseEventArgs e)
        {
            pictureBoxLog.Image = Resources._3kn3;

        }

        // Перевод кнопки в ненажатое состояние
        private void pictureBoxLog_MouseUp(object sender, MouseEventArgs e)
        {
            pictureBoxLog.Image = Resources._3kn1;
        }

        // Перевод кнопки в состояние "выбрана"
        private void pictureBoxLog_MouseEnter(object sender, EventArgs e)
        {
            pictureBoxLog.Image = Resources._3kn2;
        }

        // Перевод кнопки в состояние "невыбрана"
        private void pictureBoxLog_MouseLeave(object sender, EventArgs e)
        {
            pictureBoxLog.Image = Resources._3kn1;
        }

        #endregion
        #endregion

        #region Панель ярлыков
        #region Кнопка "Помощь"
        // Нажатие кнопки "Помощь"
        private void pictureBoxHelp_Click(object sender, EventArgs e)
        {
            // The manual path is built from the application folder; Process.Start opens it with
            // whatever program is associated with PDF files, and a failure is logged and reported.
            try
            {
                Process.Start(Global._appPath + @"\manual.pdf");
            }
            catch (Exception ex)
            {
                Log.debugInfo("App.Manual - " + ex.ToString());
                Log.logError("Ошибка открытия файла справки: " + ex.Message);
            }
        }

        // Перевод кнопки в нажатое состояние
        private void pictureBoxHelp_MouseDown(object sender, MouseEventArgs e)
        {
            pictureBoxHelp.Image = Resources._4kn3;
        }

        // Перевод кнопки в ненажатое состояние
        private void pictureBoxHelp_MouseUp(object sender, MouseEventArgs e)
        {
            pictureBoxHelp.Image = Resources._4kn1;
        }

        // Перевод кнопки в состояние "выбрана"
        private void pictureBoxHelp_MouseEnter(object sender, EventArgs e)
        {
            pictureBoxHelp.Image = Resources._4kn2;
        }

        // Перевод кнопки в состояние "невыбрана"
        private void pictureBoxHelp_MouseLeave(object sender, EventArgs e)
        {
            pictureBoxHelp.Image = Resources._4kn1;
        }

        #endregion

        #region Кнопка "Сайт"
        // Нажатие кнопки "Сайт"
        private void pictureBoxSite_Click(object sender, EventArgs e)
        {
            try
            {
                // GetBrowserPath returns an empty string when no browser is found, and in that
                // case "iexplore" is used instead.
                string strBrowser = GetBrowserPath();
                if (strBrowser == string.Empty)
                    strBrowser = "iexplore";
                Process.Start(strBrowser, "http://www.ups-vendor.example");
            }
            catch (Exception ex)
            {
                // If the first launch throws, a second attempt is made with "IEXPLORE"; only if
                // that also fails does the user see a warning.
                try
                {
                    Process.Start("IEXPLORE", "http://www.ups-vendor.example");
                }
                catch (Exception ex2)
                {
                    MessageBox.Show("Отсутствуют доступные браузеры для открытия web ресурса", "Предупреждение", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// Reads the default value of the HTTP open command from HKEY_CLASSES_ROOT, or, if that key
        /// is missing, the default value of the per-user http URL association, and cuts it down to
        /// an executable path; any exception returns an empty string.
        /// </summary>
        private static string GetBrowserPath()
        {
            string browser = string.Empty;
            RegistryKey key = null;
            try
            {
                key = Registry.ClassesRoot.OpenSubKey(@"HTTP\shell\open\command", false);
                if (key == null)
                    key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http");


                if (key != null)
                {
                    // Lowercases the value and strips all double quotes. Example:
                    // "C:\Apps\Browser.exe" -- "%1" becomes c:\apps\browser.exe -- %1.
                    browser = key.GetValue(null).ToString().ToLower().Replace("\"", "");
                    // When text follows the executable, everything after the last ".exe" is cut
                    // off. Continuing the example, the result is c:\apps\browser.exe, and a value
                    // already ending in exe is kept as it is.
                    if (!browser.EndsWith("exe"))
                        browser = browser.Substring(0, browser.LastIndexOf(".exe") + 4);

                    key.Close();
                }
            }
            catch
            {
                // A null default value makes ToString throw, so that case also ends here and
                // returns an empty string after the key is closed.
                if (key != null) key.Close();
                return string.Empty;
            }
            return browser;
        }

        // Перевод кнопки в нажатое состояние
        private void pictureBoxSite_MouseDown(object sender, MouseEventArgs e)
        {
            pictureBoxSite.Image = Resources._5kn3;
        }

        // Перевод кнопки в ненажатое состояние
        private void pictureBoxSite_MouseUp(object sender, MouseEventArgs e)
        {
            pictureBoxSite.Image = Resources._5kn1;
        }

        // Перевод кнопки в состояние "выбрана"
        private void pictureBoxSite_MouseEnter(object sender, EventArgs e)
        {
            pictureBoxSite.Image = Resources._5kn2;
        }

        // Перевод кнопки в состояние "невыбрана"
        private void pictureBoxSite_MouseLeave(object sender, EventArgs e)
        {
            pictureBoxSite.Image = Resources._5kn1;
        }

        #endregion

        #region Кнопка "Настройки"
        // Нажатие кнопки "Настройки"
        private void pictureBoxGear_Click(object sender, EventArgs e)
        {
            // The settings dialog opens only when Global.paramUpdated equals 2. Otherwise a
            // message appears whose text depends on Global.connect: above 1 means connected but
            // parameters are not read yet, and 0 or 1 means no connection yet.
            if (Global.paramUpdated != 2)
            {
                if (Global.connect > 1)
                    MessageBox.Show("Параметры ИБП еще не обновлены, пожалуйста повторите попытку позже", "Ожидание данных", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                else
                    MessageBox.Show("Связь с ИБП еще не установлена, параметры не могут быть считаны", "Ожидание данных", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // The dialog gets its own handler for message updates, routed to updateMessages; the
            // handler goes away when the dialog is disposed.
            frmUPSConfig config = new frmUPSConfig();
            config.onUpdateMessages += new frmUPSConfig.dOnUpdateMessages(updateMessages);
            config.ShowDialog();
            // After settings are written, the gear returns to the same inactive image the
            // constructor sets and paramUpdated is reset to 0, so the dialog stays locked until
            // parameters have been read again.
            if (config.setData)
            {
                pictureBoxGear.Image = Resources._6kn2;
                Global.paramUpdated = 0;
            }
            config.Dispose();
        }
        #endregion
        #endregion
    }
}
