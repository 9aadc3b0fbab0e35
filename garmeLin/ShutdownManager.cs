/*
 * Runs an automatic OS shutdown when mains power is lost, with settings read from and written back
 * to the sqliteHelper config store. Power events arrive through onStateChange or onUPSModeChange
 * and start two background threads. One thread steps through an initial wait, an optional external
 * program, an optional delayed UPS power-off command and then shutdown, hibernation or suspend.
 * The other raises onWarning countdown callbacks. Both threads share the volatile _state field,
 * and setting it back to none makes each of them return at its next check after a sleep. Until
 * Init runs, every delay field is zero.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;

namespace garmeLin
{
    public static class  ShutdownManager
    {
        /// <summary>
        /// Read and written by the thread that calls onStateChange and by both worker threads;
        /// volatile so that each check after a sleep sees the latest value.
        /// </summary>
        static volatile state _state=state.none;
        public static bool shutdown_aftertime;
        public static bool shutdown_lowlevel;
        /// <summary>
        /// Seconds of initial wait after mains loss.
        /// </summary>
        public static int shutdown_time;
        public static bool shutdown_ups;
        public static int shutdown_ups_time;
        public static string shutdown_filename;
        /// <summary>
        /// Minutes, not seconds: it is multiplied by 60 for the total time and by 60000 for the
        /// sleep.
        /// </summary>
        public static int shutdown_file_timeout;
        public static int shutdown_warning;
        public static int shutdown_warning_repeat;
        /// <summary>
        /// 0 is a forced shutdown, 1 is hibernate, 2 is suspend, and any other value powers nothing
        /// off.
        /// </summary>
        public static int shutdown_type;

        public delegate void dOnWarning(int time_left);
        public delegate void dOnShutdownCancel();
        public delegate void dOnUpdateMessages();
        public delegate void dOnWarningBattery();

        public static ShutdownManager.dOnWarning onWarning;
        public static ShutdownManager.dOnUpdateMessages onUpdateMessages;
        public static ShutdownManager.dOnShutdownCancel onShutdownCancel;
        public static ShutdownManager.dOnShutdownCancel onShutdownStop;
        public static ShutdownManager.dOnWarningBattery onWarningBattery;

        static Thread warningThread=null;
        static Thread shutdownThread=null;

        /// <summary>
        /// Declaration order matters, because onStateChange compares states with "&lt;".
        /// </summary>
        public enum state
        {
            none,//не ждем, выключения по времени
            prewaiting,
            fileexecution,
            shutdowning//таймер запустился
        }

        public static class States//состояния для onStateChange
        {
            /// <summary>
            /// Passed as newState alongside 1 (mains lost) and 0 (mains back).
            /// </summary>
            public const int BattQue2min = 2;//низкий уровень батареи
        }

        public static void Init()
        {
            // Any stored value other than "0" enables this, whereas lowlevel and ups below need
            // exactly "1".
            shutdown_aftertime = (sqliteHelper.getConfig("shutdown_aftertime") != "0");//выключение по времени
            // TryParse yields 0 on failure, so a missing, unparsable or stored zero value all fall
            // back to the default; zero can never be kept.
            Int32.TryParse(sqliteHelper.getConfig("shutdown_time"), out shutdown_time);//время до выключения
            if (shutdown_time == 0) shutdown_time = 1800;

            shutdown_lowlevel = sqliteHelper.getConfig("shutdown_lowlevel") == "1";

            shutdown_ups = sqliteHelper.getConfig("shutdown_ups") == "1";//выключение ИБП
            Int32.TryParse(sqliteHelper.getConfig("shutdown_ups_time"), out shutdown_ups_time);//время до выключения
            if (shutdown_ups_time == 0) shutdown_ups_time = 20;

            shutdown_filename = sqliteHelper.getConfig("shutdown_filename");//выключение по файлу
            Int32.TryParse(sqliteHelper.getConfig("shutdown_file_timeout"), out shutdown_file_timeout);//время ожидания для файла
            if (shutdown_file_timeout == 0) shutdown_file_timeout = 1;

            Int32.TryParse(sqliteHelper.getConfig("shutdown_warning"), out shutdown_warning);//время предупреждения
            if (shutdown_warning == 0) shutdown_warning = 60;

            Int32.TryParse(sqliteHelper.getConfig("shutdown_warning_repeat"), out shutdown_warning_repeat);//время после котрого повторяется предупержедение
            if (shutdown_warning_repeat == 0) shutdown_warning_repeat = 30;

            // Has no fallback, so an unparsable value gives 0, a forced shutdown.
            Int32.TryParse(sqliteHelper.getConfig("shutdown_type"), out shutdown_type);
        }

        /// <summary>
        /// Writes the same keys that Init reads, so a saved zero comes back as the default on the
        /// next Init.
        /// </summary>
        public static void SaveConfig()
        {
            sqliteHelper.updateConfig("shutdown_aftertime", shutdown_aftertime ? "1" : "0");
            sqliteHelper.updateConfig("shutdown_time", shutdown_time.ToString());

            sqliteHelper.updateConfig("shutdown_lowlevel", shutdown_lowlevel ? "1" : "0");

            sqliteHelper.updateConfig("shutdown_ups", shutdown_ups ? "1" : "0");
            sqliteHelper.updateConfig("shutdown_ups_time", shutdown_ups_time.ToString());

            sqliteHelper.updateConfig("shutdown_filename", shutdown_filename);
            sqliteHelper.updateConfig("shutdown_file_timeout", shutdown_file_timeout.ToString());

            sqliteHelper.updateConfig("shutdown_warning", shutdown_warning.ToString());
            sqliteHelper.updateConfig("shutdown_warning_repeat", shutdown_warning_repeat.ToString());

            sqliteHelper.updateConfig("shutdown_type", shutdown_type.ToString());

            sqliteHelper.saveConfig();
        }

        /// <summary>
        /// Example: with a program set, shutdown_time 1800 and shutdown_file_timeout 1, the result
        /// is 1*60+1800 = 1860 seconds.
        /// </summary>
        public static int getTotalShutdownTime_s()//полное время перед выключением (при таймере по времени)
        {
            if (shutdown_filename == "")
                return shutdown_time;
            else
                return shutdown_file_timeout*60+shutdown_time;
        }

        /// <summary>
        /// The three checks below are independent and each is matched on newState and the current
        /// _state.
        /// </summary>
        public static void onStateChange(int newState)//сменилось состояние на сеть
        {
            if(RemoteShutdowner.main!=null)RemoteShutdowner.main.onShutdownStateChange(newState);

            // Only starts from idle, so a repeated mains-loss event during a running countdown is
            // ignored.
            if (newState == 1 && shutdown_aftertime && _state == state.none) //сеть исчезла и включено завершение
            {
                sqliteHelper.addMessage("WARNING:Запущен отсчёт времени до закрытия ОС");
                if (onUpdateMessages != null) onUpdateMessages();

                if (shutdownThread != null) shutdownThread.Abort();
                shutdownThread = new Thread(ShutdownThread);
                shutdownThread.Start(0);

                if (warningThread != null) warningThread.Abort();
                warningThread = new Thread(WarningThread);
                // The warning countdown covers the initial wait plus the program wait, even if the
                // program later fails to start.
                warningThread.Start(getTotalShutdownTime_s());
            }
            
            // Allowed while idle or during the initial wait, but not once the program is running
            // or the shutdown has begun.
            if ((newState == States.BattQue2min) && shutdown_lowlevel && _state<state.fileexecution) //низкий уровень батареи
            {
                sqliteHelper.addMessage("WARNING:Досрочное закрытие ОС из-за разряда батареи");
                if (onUpdateMessages != null) onUpdateMessages();

                // Reset before the new thread starts, because ShutdownThread returns at once
                // unless the state is none.
                _state = state.none;
                Stop();
                shutdownThread = new Thread(ShutdownThread);
                // Mode 1 skips the initial wait and goes straight to the program and shutdown
                // steps.
                shutdownThread.Start(1);

                if (warningThread != null) warningThread.Abort();
     
                if (onWarningBattery != null) onWarningBattery();
            }

            // Cancelling does not abort the threads; resetting _state below makes both of them
            // return at their next check.
            if (newState == 0 && _state!=state.none)//сеть появилась и выключение запущено
            {
                // "CS=" is sent only after the shutdown stage is reached, which is where a UPS
                // command may already have gone out.
                if (_state == state.shutdowning)//если выключение по таймеру запряталось то отменить его
                    ServiceAdapter.sendCommand("CS=");

                if (onShutdownCancel != null) onShutdownCancel();

                _state = state.none;
                sqliteHelper.addMessage("MSG:Отмена процедуры завершения работы ОС");
                Global.askOnClose = true;
            }
        }

        private static void ShutdownThread(object mode_)//поток выключения
        {
            try
            {
                int mode = (int)mode_;
                // Keeps a second shutdown sequence from running while one is active.
                if (_state != state.none) return;

                if (mode == 0)  //если по таймеру, то запускаем ожидание
                {
                    _state = state.prewaiting;

                    Thread.Sleep(shutdown_time * 1000);

                    // If mains came back or a low-battery restart reset the state during the
                    // sleep, this run ends.
                    if (_state != state.prewaiting) return;
                }


                //если задан файл для выполения, то запустить его
                if (shutdown_filename != "" && myProsessStart())
                {
                    sqliteHelper.addMessage("MSG:Запущен исполняемый файл при закрытии ОС");
                    if (onUpdateMessages != null) onUpdateMessages();

                    _state = state.fileexecution;

                    Thread.Sleep(shutdown_file_timeout * 60000);//ждем запущенный файл


                    if (_state != state.fileexecution) return;
                }

                // From here on, a mains-return event also sends "CS=".
                _state = state.shutdowning;

                //выключаем компьютер
                if (shutdown_ups)
                {
                    sqliteHelper.addMessage("WARNING:Отправлена команда выключения ИБП через заданное время");
                    if (onUpdateMessages != null) onUpdateMessages();

                    string FormattedString;
                    // Examples: 5 gives "S.5=", 20 gives "S02=", 25 also gives "S02=" because the
                    // units are dropped, and 150 gives "S15=".
                    if (shutdown_ups_time < 10)
                    {
                        FormattedString = String.Format("S.{0}=", shutdown_ups_time);
                    }
                    else if (shutdown_ups_time < 100)
                    {
                        FormattedString = String.Format("S0{0}=", shutdown_ups_time/10);
                    }
                    else
                    {
                        FormattedString = String.Format("S{0}=", shutdown_ups_time/10);//десятки секунд
                    }
                    ServiceAdapter.sendCommand(FormattedString);
                }

                sqliteHelper.addMessage("MSG:Работа ОС завершена");
                if (onUpdateMessages != null) onUpdateMessages();


                // Set back to none before powering off, so that cancel events no longer apply.
                _state = state.none;
                // The countdown can outlast the real sequence, for example after mode 1 or a
                // failed program start, so it is stopped here.
                if (warningThread != null) warningThread.Abort();
                if (onShutdownStop != null) onShutdownStop();
                myShutdownPC();

            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Log.debugInfo("Ошибка в потоке завершения работы:" + ex.Message);
            }
            finally
            {
                if (shutdownThread == Thread.CurrentThread) shutdownThread = null;//прерванный поток не стирает новый
            }
        }

        /// <summary>
        /// Example: total 1860 with warning 60 and repeat 30 sleeps 1800 s, warns with 60, warns
        /// with 30 after 30 s, and then stops when time_left reaches 0.
        /// </summary>
        private static void WarningThread(object totaltime_s)//поток предупреждений
        {
            try
            {
                int totaltime = (int)totaltime_s;
                int sleeping_time = totaltime - shutdown_warning;

                int time_left = totaltime;

                // When the warning lead is at least the total time, the first warning comes after
                // 100 ms and reports the full total.
                if (sleeping_time <= 0)
                {
                    Thread.Sleep(100);//на всякий случай делаем задержку
                    sleeping_time = 0;
                }
                else
                    Thread.Sleep(sleeping_time * 1000);

                // Ends if the sequence was cancelled during the long sleep.
                if (_state == state.none) return;
                
                time_left -= sleeping_time;

                if (time_left <= 0) return;
                if (onWarning != null) 
                    onWarning(time_left);

                Thread.Sleep(shutdown_warning_repeat * 1000);


                while (_state != state.none)
                {
                    time_left -= shutdown_warning_repeat;
                    if (time_left <= 0) return;
                    if (onWarning != null) 
                        onWarning(time_left);
                    Thread.Sleep(shutdown_warning_repeat * 1000);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Log.debugInfo("Ошибка в потоке вывода предупреждений о завершении:" + ex.Message);
            }
            finally
            {
                if (warningThread == Thread.CurrentThread) warningThread = null;//прерванный поток не стирает новый
            }
        }

        /// <summary>
        /// Returns right after launch without waiting for the program; the caller's sleep is the
        /// only wait.
        /// </summary>
        static bool myProsessStart()//запуск процесса
        {
            ProcessStartInfo myProcessInfo = new ProcessStartInfo();
            myProcessInfo.FileName = shutdown_filename;
            try
            {
                Process.Start(myProcessInfo);
                return true;
            }
            catch (Exception ex)
            {
                Log.logError("Не удалось запустить исполняемый файл при закрытии ОС: " + ex.Message);
                return false;
            }
        }

        static void myShutdownPC()
        {
            if (shutdown_type == 0)
            {
                // Cleared just before the forced shutdown; the cancel path in onStateChange sets
                // it back to true.
                Global.askOnClose = false;
                ExitWindows.Shutdown(ExitWindows.ShutdownMethod.Force | ExitWindows.ShutdownMethod.ShutDown, ExitWindows.ShutdownReason.FlagPlanned);
            }
            else if (shutdown_type == 1)
                Application.SetSuspendState(PowerState.Hibernate, true, true);
            else if (shutdown_type == 2)
                Application.SetSuspendState(PowerState.Suspend, true, true);
        }
        
        /// <summary>
        /// Does not reset _state; onStateChange sets it to none itself before starting a new
        /// sequence.
        /// </summary>
        public static void Stop()
        {
            if (warningThread != null) warningThread.Abort();
            if (onShutdownStop != null) onShutdownStop();
            if (shutdownThread != null) shutdownThread.Abort();
            shutdownThread = null;
            warningThread = null;
        }

        /// <summary>
        /// 'B' is treated as mains lost (1), and every other mode is treated as mains back (0),
        /// which cancels a running countdown.
        /// </summary>
        public static void onUPSModeChange(char mode)//смена режима ИБП (дублирование)
        {
            if (mode == 'B')
                onStateChange(1);
            else
                onStateChange(0);
        }

    }
}
