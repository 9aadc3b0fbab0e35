/*
 * Runs the form's link to the background service and turns its text replies into shared readings,
 * settings and on-screen state. ReceiveThreadFunction loops on a worker thread, answers each reply
 * with a new request, and hands each reply line to parserMSG. parserMSG fills the Global reading
 * and parameter objects, pops tray balloons and reloads the event list through updateMessages.
 * setYesMode and setNoMode switch the panels when a link is made or lost, and setNoMode also
 * clears the connection state and calls ResetData. Timers redraw the battery and runtime labels
 * and repeat the alarm beep while is_sound is set, and the picture-box handlers clear, reset or
 * export the SQLite event log.
 */
using System;
using System.Windows.Forms;
using System.Data.SQLite;
using System.IO;
using System.Text;
using System.Threading;

using System.Drawing;
using SkinFramework;
using garmeLin.Classes;

namespace garmeLin
{
    public partial class frmMain : System.Windows.Forms.Form
    {
        /// <summary>
        /// Flag values for MessageBeep. Only MB_ICONASTERISK is passed in this file.
        /// </summary>
        enum BeepFlag : int
        {
            MB_ICONASTERISK = 0x00000040,
            MB_ICONEXCLAMATION = 0x00000030,
            MB_ICONERROR = 0x00000010,
            MB_OK = 0x00000000
        }

        /// <summary>
        /// Shows the pressed image while the button is held.
        /// </summary>
        void pictureBoxGear_MouseDown(object sender, MouseEventArgs e)
        {
            pictureBoxGear.Image = Properties.Resources._6kn3;
        }

        /// <summary>
        /// On release the gear goes to _6kn1 once paramUpdated is 2, which the QBV branch of
        /// parserMSG sets, and to _6kn2 otherwise.
        /// </summary>
        void pictureBoxGear_MouseUp(object sender, MouseEventArgs e)
        {
            if (Global.paramUpdated == 2)
                pictureBoxGear.Image = Properties.Resources._6kn1;
            else
                pictureBoxGear.Image = Properties.Resources._6kn2;
        }

        void pictureBoxGear_MouseEnter(object sender, EventArgs e)
        {
            pictureBoxGear.Image = Properties.Resources._6kn2;
        }

        /// <summary>
        /// Uses the same choice as MouseUp, so the marker set by parsing survives hovering.
        /// </summary>
        void pictureBoxGear_MouseLeave(object sender, EventArgs e)
        {
            if (Global.paramUpdated == 2)
                pictureBoxGear.Image = Properties.Resources._6kn1;
            else
                pictureBoxGear.Image = Properties.Resources._6kn2;
        }

        /// <summary>
        /// Asks first, with No as the default button. After clearing the counter it writes a
        /// message so the list has an entry, reloads the list, and sets the start-date label from
        /// the oldest stored time.
        /// </summary>
        void pictureBoxClearCount_Click(object sender, EventArgs e)
        {      
            if (MessageBox.Show("Действительно обнулить счетчик событий?", this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question,MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                sqliteHelper.cleanCount();
                sqliteHelper.addMessage("MSG: Счетчик событий обнулен");
                updateMessages();
                DateTime dt;
                // Values up to 1000 count as no stored date, and the current time is shown
                // instead. A larger value is read as a Windows file time, and getMinDate is called
                // again for the conversion.
                if (sqliteHelper.getMinDate() > 1000)
                {
                    dt = DateTime.FromFileTime(sqliteHelper.getMinDate());
                }
                else
                {
                    dt = DateTime.Now;
                }
                labelStartLogDate.Text = "Отсчет событий начат с " + dt.ToString("dd.MM.yyyy");
            }
        }

        /// <summary>
        /// The clear-counter, clear-log and export buttons share one image pattern: suffix 3 while
        /// pressed, 2 on hover, 1 on release or leave.
        /// </summary>
        void pictureBoxClearCount_MouseDown(object sender, MouseEventArgs e)
        {
            pictureBoxClearCount.Image = Properties.Resources.obnulit3;
        }

        void pictureBoxClearCount_MouseUp(object sender, MouseEventArgs e)
        {
            pictureBoxClearCount.Image = Properties.Resources.obnulit1;
        }

        void pictureBoxClearCount_MouseEnter(object sender, EventArgs e)
        {
            pictureBoxClearCount.Image = Properties.Resources.obnulit2;
        }

        void pictureBoxClearCount_MouseLeave(object sender, EventArgs e)
        {
            pictureBoxClearCount.Image = Properties.Resources.obnulit1;
        }

        /// <summary>
        /// Empties the messages table after a confirmation that defaults to No. It then adds one
        /// entry recording the clear, so the reloaded list holds that entry.
        /// </summary>
        void pictureBoxClearLog_Click(object sender, EventArgs e)
        {
            
            if (MessageBox.Show("Действительно очистить журнал событий?", this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question,MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                sqliteHelper.cleanTable("messages");
                sqliteHelper.addMessage("MSG: Журнал событий очищен");
                updateMessages();
            }
           
        }

        void pictureBoxClearLog_MouseDown(object sender, MouseEventArgs e)
        {
            pictureBoxClearLog.Image = Properties.Resources.clearLog3;
        }

        void pictureBoxClearLog_MouseUp(object sender, MouseEventArgs e)
        {
            pictureBoxClearLog.Image = Properties.Resources.clearLog1;
        }

        void pictureBoxClearLog_MouseEnter(object sender, EventArgs e)
        {
            pictureBoxClearLog.Image = Properties.Resources.clearLog2;
        }

        void pictureBoxClearLog_MouseLeave(object sender, EventArgs e)
        {
            pictureBoxClearLog.Image = Properties.Resources.clearLog1;
        }

        /// <summary>
        /// Writes the event log to a CSV file the user picks, in the windows-1251 encoding with
        /// semicolon separators. Rows keep the stored order and are numbered upward from 1. The
        /// list view, by contrast, reverses the order and numbers downward.
        /// </summary>
        void pictureBoxExportLog_Click(object sender, EventArgs e)
        {
            StreamWriter sw = null;
            try
            {       
                exportFileDialog.FileName = "log";
                exportFileDialog.Filter = "csv files (*.csv)|*.csv";
                // Cancelling the dialog, or an empty file name, writes nothing.
                if (exportFileDialog.ShowDialog() == DialogResult.OK && exportFileDialog.FileName.Length>0)
                {
                    sw = new StreamWriter(exportFileDialog.FileName, false, Encoding.GetEncoding("windows-1251"));
                    var msgs = sqliteHelper.getMessages();
                    int i = 1;
                    int level = 0;
                    string str="";
                    sw.WriteLine("№;Уровень важности;Сообщение;Дата поступления;Время поступления");
                    foreach (var msg in msgs)
                    {
                        // Only two or three colon parts rebuild the text. For example,
                        // "ALARM:Overload:L1" gives "Overload:L1". Any other count, four parts
                        // included, leaves the text empty, though the row is still written when
                        // the type is known.
                        var words = msg.msg.Split(':');
                        string status;
                        switch (words.Length)
                        {
                            case 2 :status = words[1]; break;
                            case 3 :status = words[1]+":"+words[2]; break;
                            default: status=""; break;
                        }
                        // level uses the same 0, 1, 2 scale as the list icons. Unknown types skip
                        // the row and use up no number.
                        switch (words[0].ToUpper()) {
                            case "MSG":
                            case "MODE":
                                str = status;
                                level=0;
                                break;
                            case "WARNING":
                                str = status;
                                level=1;
                                break;
                            case "ALARM":
                                str = status;
                                level = 2;
                                break;
                            case "WARNING OFF":
                                str = "Отмена:"+status;
                                level = 0;
                                break;
                            case "ALARM OFF":
                                str = "Отмена аварии:"+status;
                                level = 0;
                                break;
                            default: continue;
                        }
                        DateTime dt = DateTime.FromFileTime(msg.pubDate);
                        // Date and time go in separate columns, with the date written year first.
                        sw.WriteLine(i.ToString() + ";" + level.ToString()+";"+str + ";" + dt.ToString("yyyy.MM.dd") + ";" + dt.ToString("HH:mm:ss"));
                        i++;
                    }
                    // Closed here on success. The catch closes the writer only when an exception
                    // was thrown.
                    sw.Close();
                }
            }
            catch
            {
                // Any failure, from the dialog to the last write, closes the partial file and logs
                // one fixed message. The exception itself is not recorded.
                try { if (sw != null) sw.Close(); }
                catch { }
                Log.logError("Не удалось сохранить файл", true);
            }
            
        }
         
        void pictureBoxExportLog_MouseDown(object sender, MouseEventArgs e)
        {
            pictureBoxExportLog.Image = Properties.Resources.eksport3;
        }

        void pictureBoxExportLog_MouseUp(object sender, MouseEventArgs e)
        {
            pictureBoxExportLog.Image = Properties.Resources.eksport1;
        }

        void pictureBoxExportLog_MouseEnter(object sender, EventArgs e)
        {
            pictureBoxExportLog.Image = Properties.Resources.eksport2;
        }

        void pictureBoxExportLog_MouseLeave(object sender, EventArgs e)
        {
            pictureBoxExportLog.Image = Properties.Resources.eksport1;
        }

        /// <summary>
        /// On each tick it shows the remaining battery time, picks the battery image from the
        /// capacity, refreshes the readings through updateData, and beeps while an alarm is active.
        /// </summary>
        void timerUpdate_Tick(object sender, EventArgs e)
        {
            try
            {
                // The time shows only in modes 'L', 'B' or 'T'. For three-phase output it also
                // needs _power of at most 3000 or model type "RE". Example: output_phase 3, _power
                // 6000 and another model show "-----".
                if (
                        (Global._ups_mode == 'L' || Global._ups_mode == 'B' || Global._ups_mode=='T') &&
                        (Global.output_phase != 3 || (Global._power <= 3000 || Global._modelType == "RE"))
                    )
                {
                    // An empty value is replaced by "00000" in the shared parameters themselves,
                    // so the replacement stays until parsing overwrites it.
                    if (Global.curParameters.battime == "")
                        Global.curParameters.battime = "00000";
                    Invoke(new MethodInvoker(delegate()
                    {
                        label4.Text = Global.curParameters.battime;//текущие данные
                        // label5 and label9 copy label4's current visibility; they are not forced
                        // on.
                        label5.Visible = label9.Visible = label4.Visible;
                    }));
                }
                else
                {
                    Invoke(new MethodInvoker(delegate()
                    {
                        label4.Text = "-----";
                        label9.Visible = false;
                    }));
                }
                // batcap is parsed and then decremented to index the bitmap array. Examples: "50"
                // selects index 49, and "" becomes "1" and selects index 0. A failed parse leaves
                // 0, which drops to -1, and any result outside 0 to 99 falls back to index 9.
                if (Global.curParameters.batcap == "")
                    Global.curParameters.batcap = "1";
                int capacity = -1;
                int.TryParse(Global.curParameters.batcap, out capacity);
                capacity--;
                if (capacity >= 0 && capacity < 100)
                    pictureBoxBattery.Image = _batteryBitmaps[capacity];
                else
                    pictureBoxBattery.Image = _batteryBitmaps[9];

                updateData();

                // The ALARM branch of parserMSG sets is_sound and timerSound_Tick clears it, so
                // the beep repeats on each tick between those two events.
                if (is_sound)
                {
                    MessageBeep(BeepFlag.MB_ICONASTERISK);
                }
            }
            catch (Exception ex)
            {
                Log.debugInfo("App.Tick - " + ex.ToString());
                Log.logError("Ошибка обработки данных: "+ex.Message);
            }
        }

        
       
        /// <summary>
        /// Ends the repeating beep that the ALARM branch of parserMSG starts.
        /// </summary>
        void timerSound_Tick(object sender, EventArgs e)
        {
            is_sound = false;
        }

        /// <summary>
        /// Shows the waiting label only while the monitor panel is the current menu item; other
        /// panels are left alone.
        /// </summary>
        void setGettingData()
        {
            if (cur_menu_item == "groupBoxMonitor")
            {
                Invoke(new MethodInvoker(delegate()
                {
                    labelErrorMsg.Visible = false;
                    labelGettingDataMsg.Visible = true;
                }));
            }
        }

        /// <summary>
        /// Puts the form in the no-link state and clears the connection state. The UI part sits in
        /// a try block, so an error there is logged and the state reset after it still runs.
        /// </summary>
        void setNoMode()
        {
            try
            {
                // Stops the view timer first, so SetGroupBoxMonitorVisible cannot show the monitor
                // boxes again after they are hidden below.
                updateView.Enabled = false;
                // The current panel decides what stays visible. The monitor panel gets the error
                // label, and the statistics and log panels keep their box and show their
                // placeholder picture.
                switch (cur_menu_item)
                {
                    case "groupBoxMonitor":
                        Invoke(new MethodInvoker(delegate()
                        {
                            labelErrorMsg.Visible = true;
                        }));
                        break;
                    case "groupBoxStat":
                        Invoke(new MethodInvoker(delegate()
                        {
                            groupBoxStat.Visible = true;
                            groupBoxStat.Enabled = true;
                        }));
                        Invoke(new MethodInvoker(delegate()
                        {
                            pictureBoxStat.Visible = true;
                            pictureBoxStat.Enabled = true;
                        }));
                        break;
                    case "groupBoxLog":
                        Invoke(new MethodInvoker(delegate()
                        {
                            groupBoxLog.Visible = true;
                            groupBoxLog.Enabled = true;
                        }));
                        Invoke(new MethodInvoker(delegate()
                        {
                            pictureBoxLog.Visible = true;
                            pictureBoxLog.Enabled = true;
                        }));
                        break;
                }
                // Hides every monitoring element whatever the panel, clears the model and
                // connection icons and shows the no-link mode text.
                Invoke(new MethodInvoker(delegate()
                {
                    groupBoxMonitor.Visible = false;
                    groupBoxMonitor.Enabled = false;
                    labelGettingDataMsg.Visible = false;
                    groupBoxMonitor3Ph.Visible = false;
                    groupBoxMonitor3Ph.Enabled = false;
                    pictureBoxModel.Image = null;
                    pictureBoxConnection.Image = null;
                    label4.Visible = false;
                    label5.Visible = false;
                    label9.Visible = false;
                    labelWorkMode.Visible = true;
                    labelWorkMode.Text = "Режим: нет связи";
                    labelChargeBattery.Visible = false;
                    labelChargeBattery.Enabled = false;
                    pictureBoxBattery.Visible = false;
                    pictureBoxBattery.Enabled = false;
                }));
            } catch (Exception ex)
            {
                Log.debugError(ex, "setNoMode");
            }

            // With connect at 0, MEASURE replies no longer call setYesMode. paramUpdated 0 returns
            // the gear to _6kn2 on the next hover or release, and clearing _oldFlags makes the
            // next FLAG string apply in full.
            Global.connect = 0;
            Global.paramUpdated = 0;
            _lastModel = "";
            Global._ups_mode = '-';
            _oldFlags = "";
            
            // Puts every reading back to its zero text and both relay states to "NA".
            ResetData();
        }

        /// <summary>
        /// Called from the MEASURE branch of parserMSG on the worker thread, so each UI change goes
        /// through Invoke. It restarts the view timer and swaps the current panel's placeholder
        /// picture for its real content.
        /// </summary>
        void setYesMode()
        {
            try
            {
                Invoke(new MethodInvoker(delegate()
                {
                    updateView.Enabled = true;// таймер формы работает только в потоке формы
                    labelGettingDataMsg.Visible = false;
                    labelErrorMsg.Visible = false;
                }));
                switch (cur_menu_item)
                {
                    case "groupBoxMonitor":
                        Invoke(new MethodInvoker(delegate()
                        {
                            pictureBoxMonitor.Visible = false;
                            pictureBoxMonitor.Enabled = false;
                        }));
                        // Called outside Invoke because it marshals its own changes.
                        SetGroupBoxMonitorVisible();
                        break;
                    case "groupBoxStat":
                        Invoke(new MethodInvoker(delegate()
                        {
                            groupBoxStat.Visible = true;
                            groupBoxStat.Enabled = true;
                            pictureBoxStat.Visible = false;
                            pictureBoxStat.Enabled = false;
                        }));
                        break;
                    case "groupBoxLog":
                        Invoke(new MethodInvoker(delegate()
                        {
                            groupBoxLog.Visible = true;
                            groupBoxLog.Enabled = true;
                            pictureBoxLog.Visible = false;
                            pictureBoxLog.Enabled = false;
                        }));
                        break;
                }
                // Shows again the battery labels and image that setNoMode hid.
                Invoke(new MethodInvoker(delegate()
                {
                    label4.Visible = true;
                    label5.Visible = true;
                    label9.Visible = true;
                    labelChargeBattery.Visible = true;
                    labelChargeBattery.Enabled = true;
                    pictureBoxBattery.Visible = true;
                    pictureBoxBattery.Enabled = true;
                }));
            }
            catch (Exception ex)
            {
                Log.debugError(ex, "setYesMode");
            }
        }

        /// <summary>
        /// While the monitor panel is current, each tick applies the box choice again. A later
        /// change in Global.input_phase or output_phase then shows up without a new connection.
        /// </summary>
        void updateView_Tick(object sender, EventArgs e)
        {
            if (cur_menu_item == "groupBoxMonitor")
            {
                SetGroupBoxMonitorVisible();
            }
        }

        /// <summary>
        /// Picks the monitor layout from the phase counts. Input phase 3, or emulateI3, shows the
        /// three-phase box. Within it, output phase 3 or emulateO3 shows bypass and three-phase
        /// output and hides the single output group, and output phase 1 does the reverse. Input
        /// phase 1 shows the single-phase box, and other values change nothing.
        /// </summary>
        private void SetGroupBoxMonitorVisible()
        {
            if (Global.input_phase == 3 || emulateI3)
            {
                Invoke(new MethodInvoker(delegate()
                {
                    groupBoxMonitor3Ph.Visible = true;
                    groupBoxMonitor3Ph.Enabled = true;
                }));
                if (Global.output_phase == 3 || emulateO3)
                {
                    Invoke(new MethodInvoker(delegate()
                    {
                        groupInputBypass3Ph.Visible = true;
                        groupInputBypass3Ph.Enabled = true;
                        groupOutput3Ph_3.Visible = true;
                        groupOutput3Ph_3.Enabled = true;

                        groupOutput3Ph_1.Visible = false;
                        groupOutput3Ph_1.Enabled = false;
                    }));
                }
                else if (Global.output_phase == 1)
                {
                    Invoke(new MethodInvoker(delegate()
                    {
                        groupInputBypass3Ph.Visible = false;
                        groupInputBypass3Ph.Enabled = false;
                        groupOutput3Ph_3.Visible = false;
                        groupOutput3Ph_3.Enabled = false;

                        groupOutput3Ph_1.Visible = true;
                        groupOutput3Ph_1.Enabled = true;
                    }));
                }
            }
            else if(Global.input_phase == 1)
            {
                Invoke(new MethodInvoker(delegate()
                {
                    groupBoxMonitor.Visible = true;
                    groupBoxMonitor.Enabled = true;
                }));
            }
        }

        /// <summary>
        /// Worker loop that talks to the service. Every answer except Stop is followed by a new
        /// request, so requests and replies alternate. Stop shuts the application down and returns,
        /// and any exception is logged and ends the loop.
        /// </summary>
        private void ReceiveThreadFunction()
        {
            try
            {
                ServiceAdapter.Commands msgType=ServiceAdapter.Commands.None;
                string msg;
                ServiceAdapter.Init();
                // Waits half a second after Init before sending the first Init command.
                Thread.Sleep(500);
                ServiceAdapter.Send(ServiceAdapter.Commands.Init);
                while(true)
                {
                    // While disconnected, the loop only sleeps five seconds and calls Init again.
                    if(!ServiceAdapter.isConnected)
                    {
                        Thread.Sleep(5000);
                        ServiceAdapter.Init();
                        continue;
                    }

                    if(ServiceAdapter.Read(out msgType, out msg))
                    {
                        switch(msgType)
                        {
                            // InitAns characters are read by position. The first is '1' when the
                            // link is up, the second picks the USB or RS icon, the third sets
                            // writeEvents, and the fourth, if present, is passed on as a RAWMODE
                            // line. Example: "1103" sets the USB icon, makes writeEvents true and
                            // sends "RAWMODE:3".
                            case ServiceAdapter.Commands.InitAns:
                                if(msg[0] == '1')
                                {
                                    parserMSG("MSG:Соединение установлено");
                                    if(msg[1] == '1')
                                    {
                                        Invoke(new MethodInvoker(delegate()
                                        {
                                            pictureBoxConnection.Image = Properties.Resources.usb;
                                        }));
                                    }
                                    else
                                    {
                                        Invoke(new MethodInvoker(delegate()
                                        {
                                            pictureBoxConnection.Image = Properties.Resources.rs;
                                        }));
                                    }
                                    if(msg.Length > 3)
                                        parserMSG("RAWMODE:" + msg[3]);
                                    ServiceAdapter.Send(ServiceAdapter.Commands.Req);
                                }
                                else
                                {
                                    // A failed init waits a second and still sends a request,
                                    // which keeps the request loop going.
                                    Thread.Sleep(1000);
                                    ServiceAdapter.Send(ServiceAdapter.Commands.Req);
                                }
                                // writeEvents is true when the third character is missing or '0'.
                                // Example: "11" gives true, and "111" gives false.
                                writeEvents = (msg.Length<=2 || msg[2] == '0');
                                break;
                            case ServiceAdapter.Commands.ReqAns:
                                // A reply can carry several lines, and each non-empty line is
                                // handled as a separate message.
                                if(msg.Length > 0)
                                    foreach(string s in msg.Split('\n'))
                                        if (s.Length > 0)
                                           parserMSG(s);
                                ServiceAdapter.Send(ServiceAdapter.Commands.Req);
                                break;
                            case ServiceAdapter.Commands.CmdAns:
                                onCmdAnswer(msg);
                                ServiceAdapter.Send(ServiceAdapter.Commands.Req);
                                break;
                            case ServiceAdapter.Commands.Stop:
                                // onStop runs on the UI thread because it ends the application.
                                // Returning here ends the worker.
                                Invoke(new MethodInvoker(delegate()
                                {
                                    onStop();
                                }));
                                return;
                        }
                    }
                    // Pauses 100 ms between reads, including after an answer has been handled.
                    Thread.Sleep(100);
                }
            }
            catch (Exception ex)
            {
                Log.debugError(ex, "ReceiveThreadFunction");
            }
        }

        /// <summary>
        /// Formats a dotted number string for display with a comma and exactly decm decimals. It
        /// drops leading zeros from the whole part and cuts extra decimals without rounding.
        /// Examples with decm 1: "012.37" gives "12,3", ".5" gives "0,5", "230" gives "230,0", and
        /// null or "" gives "0,0". With decm 0 only the whole part is returned.
        /// </summary>
        private String StringFormat(String s, int decm)
        {
            String[] parts;
            if (s == null || s == "")
            {
                string result = "0";
                if (decm > 0)
                {
                    result += ",";
                    while(decm-->0)
                        result += "0";
                }
                return result;
            }
            // Only the first two parts are used, so "1.2.3" is read as "1.2".
            parts = s.Split('.');
            parts[0] = parts[0].TrimStart('0');
            if (parts[0] == "")
                parts[0] = "0";
            if (decm > 0)
            {
                parts[0] += ",";
                if (parts.Length < 2 || parts[1].Length <= 0)
                    while (decm-- > 0)
                        parts[0] += "0";
                else
                {
                    // Extra digits are cut, not rounded: "1.99" with decm 1 gives "1,9".
                    if (parts[1].Length >= decm)
                        parts[0] += parts[1].Substring(0, decm);
                    else if (parts[1].Length < decm)
                    {
                        parts[0] += parts[1];
                        decm -= parts[1].Length;
                        while (decm-- > 0)
                            parts[0] += "0";
                    }
                }
            }
            return parts[0];
        }

        /// <summary>
        /// Called on the UI thread from the Stop answer. It closes the adapter, stops the named
        /// service and clears askOnClose before Application.Exit.
        /// </summary>
        private void onStop()
        {
            ServiceAdapter.Close();
            MyServiceInstaller.StopService("Ups_Service_1.2");
            Global.askOnClose = false;
            Application.Exit();
        }

        /// <summary>
        /// A command answer holds "name:value" pairs joined by '=', and each pair goes to
        /// BatteryTestManager.cmdAnswer. Example: "a:1=b:2" makes two calls. Empty pieces are
        /// skipped, a piece without a colon is logged and stops the rest of the message, and parts
        /// after a second colon are ignored.
        /// </summary>
        private void onCmdAnswer(string msg)
        {
            if (msg == null || msg == "")
                return;
            foreach (var st in msg.Split('='))
            {
                if (st == null || st == "")
                    continue;
                var msgs = st.Split(':');
                if (msgs.Length < 2)
                {
                    Log.debugInfo("Неверный формат ответа onCmdAnswer: " + msg);
                    return;
                }
                BatteryTestManager.cmdAnswer(msgs[0],msgs[1]);
            }
        }

        #region parserMSG
        /// <summary>
        /// Handles one text line from the service of the form "TYPE:fields", picking the branch by
        /// the type after ToUpper. word holds the second field split on spaces, and status holds
        /// the text after the type. Unknown types are ignored. An exception that no branch catches
        /// for itself is logged along with the whole line.
        /// </summary>
        private void parserMSG(string msg)
        {
            if (msg == null || msg=="") return;
            try
            {
                string[] MSG = msg.Split(':');
                string[] word = (MSG.Length > 1 ? MSG[1] : "").Split(' ');
                string status;
                // status rejoins up to three parts with colons; with four or more parts only the
                // second part is kept. Example: "ALARM:Overload:L1" gives "Overload:L1".
                switch (MSG.Length)
                {
                    case 0:
                    case 1: status = ""; break;
                    case 2: status = MSG[1]; break;
                    case 3: status = MSG[1] + ":" + MSG[2]; break;
                    default: status = MSG[1];
                        break;
                }
                switch (MSG[0].ToUpper())
                {
                    // Both limits strip leading zeros, and an all-zero field becomes "0". A line
                    // with fewer than two words throws after the first limit is stored, and the
                    // outer handler logs it.
                    case "U":
                        {
                            Global.curParameters.maxInputVoltage = word[0].TrimStart('0');
                            if (Global.curParameters.maxInputVoltage == "")
                                Global.curParameters.maxInputVoltage = "0";
                            Global.curParameters.minInputVoltage = word[1].TrimStart('0');
                            if (Global.curParameters.minInputVoltage == "")
                                Global.curParameters.minInputVoltage = "0";
                            break;
                        }
                    // Reads fields 0, 2, 3 and 4; field 1 is not used. The inner catch keeps the
                    // fields read so far when the line is short. When paramUpdated is 1, a QBV
                    // line moves it to 2 and sets the gear image that the gear mouse handlers keep
                    // showing.
                    case "QBV":
                        try
                        {
                            Global.curParameters.batnomV = word[0].TrimStart('0');
                            Global.curParameters.batgrp = word[2].TrimStart('0');
                            Global.curParameters.batcap = word[3].TrimStart('0');
                            Global.curParameters.battime = word[4].TrimStart('0');
                        }
                        catch (Exception ex) { }
                        if (Global.paramUpdated == 1)
                        {
                            Global.paramUpdated = 2;
                            Invoke(new MethodInvoker(delegate()
                            {
                                pictureBoxGear.Image = Properties.Resources._6kn1;
                            }));
                        }
                        break;
                    // A short line leaves batfullcapacity unchanged, and a non-number sets it to 0
                    // through TryParse.
                    case "QBTAH":
                        if (word.Length < 2)
                            break;
                        int.TryParse(word[1], out Global.curParameters.batfullcapacity);
                        break;
                    case "F":
                        Global.curParameters.maxInputFrenq = word[0].TrimStart('0');
                        if (Global.curParameters.maxInputFrenq == "")
                            Global.curParameters.maxInputFrenq = "0";
                        Global.curParameters.minInputFrenq = word[1].TrimStart('0');
                        if (Global.curParameters.minInputFrenq == "")
                            Global.curParameters.minInputFrenq = "0";
                        break;
                    case "HE":
                        Global.curParameters.maxEcoVoltage = word[0].TrimStart('0');
                        if (Global.curParameters.maxEcoVoltage == "")
                            Global.curParameters.maxEcoVoltage = "0";
                        Global.curParameters.minEcoVoltage = word[1].TrimStart('0');
                        if (Global.curParameters.minEcoVoltage == "")
                            Global.curParameters.minEcoVoltage = "0";
                        break;

                    case "T_RELAY1":
                        Global.curRelays.t_relay1 = word[0].TrimStart('0');
                        if (Global.curRelays.t_relay1 == "")
                            Global.curRelays.t_relay1 = "0";
                        break;
                    // Only a change of relay state reloads the event list; an equal value does
                    // nothing. setNoMode sets the state to "NA" through ResetData, so the first
                    // numeric reading after a lost link counts as a change.
                    case "RELAY1":
                        string s = word[0].TrimStart('0');
                        if (s == "")
                            s = "0";
                        if (s != Global.curRelays.s_relay1)
                        {
                            Global.curRelays.s_relay1 = s;
                            updateMessages();
                        }
                        break;
                    // Fields map by position: 0 input voltage, 1 input frequency, 2 output
                    // voltage, 3 output frequency, 4 current, 5 load, 8 battery voltage, 10
                    // temperature. Fields 6, 7 and 9 are not read. A short line stops at the first
                    // missing field and keeps the values set before it.
                    case "MEASURE":	
                        try
                        {
			                Global.curInfo.inputVoltage = StringFormat(word[0], (int)eFormatID.Float1);//входное напряжение
                            Global.curInfo.inputFrenq = StringFormat(word[1], (int)eFormatID.Float1);
                			Global.curInfo.outputVoltage = StringFormat(word[2], (int)eFormatID.Float1);//выходное напряжение
			                Global.curInfo.outputFrenq = StringFormat(word[3], (int)eFormatID.Float1);
			                Global.curInfo.outputCurrent_Sum = StringFormat(word[4], (int)eFormatID.Float1);
                			Global.curInfo.outputLoad = StringFormat(word[5], (int)eFormatID.Float1);//выходная приведенная нагрузка
			                Global.curInfo.batteryPlusVoltage = StringFormat(word[8], (int)eFormatID.Float1);
			                Global.curInfo.temperature = StringFormat(word[10], (int)eFormatID.Float1);
                        }
		                catch(Exception ex) {}
                        // The first MEASURE line after connect reaches 1 shows the live panels.
                        // Setting connect to 2 keeps later readings from doing this again until
                        // setNoMode resets it to 0.
                        if (Global.connect == 1)
                        {
                            setYesMode();
                            Global.connect = 2;
                        }
                        break;
                    case "MEAS_3PH_IV":
                        try
                        {
                            Global.curInfo.inputVoltage_L1 = StringFormat(word[0], (int)eFormatID.Float1);
                            Global.curInfo.inputVoltage_L2 = StringFormat(word[1], (int)eFormatID.Float1);
                            Global.curInfo.inputVoltage_L3 = StringFormat(word[2], (int)eFormatID.Float1);
                            Global.curInfo.inputLineVoltage_L1L2 = StringFormat(word[3], (int)eFormatID.Float1);
                            Global.curInfo.inputLineVoltage_L2L3 = StringFormat(word[4], (int)eFormatID.Float1);
                            Global.curInfo.inputLineVoltage_L3L1 = StringFormat(word[5], (int)eFormatID.Float1);
                        }
                        catch (Exception ex) {}
                        break;
                    case "MEAS_3PH_OV":
                        try
                        {
                            Global.curInfo.outputVoltage_L1 = StringFormat(word[0], (int)eFormatID.Float1);
                            Global.curInfo.outputVoltage_L2 = StringFormat(word[1], (int)eFormatID.Float1);
                            Global.curInfo.outputVoltage_L3 = StringFormat(word[2], (int)eFormatID.Float1);
                            Global.curInfo.outputLineVoltage_L1L2 = StringFormat(word[3], (int)eFormatID.Float1);
                            Global.curInfo.outputLineVoltage_L2L3 = StringFormat(word[4], (int)eFormatID.Float1);
                            Global.curInfo.outputLineVoltage_L3L1 = StringFormat(word[5], (int)eFormatID.Float1);
                        }
                        catch (Exception ex) {}
                        break;
                    case "MEAS_3PH_OC":
                        try
                        {
                            Global.curInfo.outputCurrent_L1 = StringFormat(word[0], (int)eFormatID.Float1);
                            Global.curInfo.outputCurrent_L2 = StringFormat(word[1], (int)eFormatID.Float1);
                            Global.curInfo.outputCurrent_L3 = StringFormat(word[2], (int)eFormatID.Float1);
                        }
                        catch (Exception ex) {}
                        break;
                    // Field 3 is the average load and fields 0 to 2 are the per-phase loads. The
                    // average is assigned first, so a line with only three fields leaves every
                    // load unchanged.
                    case "MEAS_3PH_LD":
                        try
                        {
                            Global.curInfo.outputLoad_Avg = StringFormat(word[3], (int)eFormatID.Float1);
                            Global.curInfo.outputLoad_L1 = StringFormat(word[0], (int)eFormatID.Float1);
                            Global.curInfo.outputLoad_L2 = StringFormat(word[1], (int)eFormatID.Float1);
                            Global.curInfo.outputLoad_L3 = StringFormat(word[2], (int)eFormatID.Float1);
                        }
                        catch (Exception ex) {}
                        break;
                    case "MEAS_3PH_BV":
                        try
                        {
                            Global.curInfo.inputBypassVoltage_L1 = StringFormat(word[0], (int)eFormatID.Float1);
                            Global.curInfo.inputBypassVoltage_L2 = StringFormat(word[1], (int)eFormatID.Float1);
                            Global.curInfo.inputBypassVoltage_L3 = StringFormat(word[2], (int)eFormatID.Float1);
                            Global.curInfo.inputBypassLineVoltage_L1L2 = StringFormat(word[3], (int)eFormatID.Float1);
                            Global.curInfo.inputBypassLineVoltage_L2L3 = StringFormat(word[4], (int)eFormatID.Float1);
                            Global.curInfo.inputBypassLineVoltage_L3L1 = StringFormat(word[5], (int)eFormatID.Float1);
                        }
                        catch (Exception ex) {}
                        break;
                    case "MEAS_3PH_BF":
                        try
                        {
                            Global.curInfo.inputBypassFrenq = StringFormat(word[0], (int)eFormatID.Float1); ;
                        }
                        catch (Exception ex) { }
                        break;
                    // parseFlags receives the whole split line and reads only its second part.
                    case "FLAG":
                        {
                            parseFlags(MSG);
                            break;
                        }
                    case "USB":
                        {
                            Invoke(new MethodInvoker(delegate()
                            {
                                pictureBoxConnection.Image = Properties.Resources.usb;
                            }));
                            break;
                        }
                    case "RS":
                        {
                            Invoke(new MethodInvoker(delegate()
                            {
                                pictureBoxConnection.Image = Properties.Resources.rs;
                            }));
                            break;
                        }
                    // Shows a tray balloon with the text for 2000 ms, then reloads the event list.
                    // The InitAns handler also comes here when the link is made.
                    case "MSG":
                        notifyTrayIcon.ShowBalloonTip(2000, "Извещение", status, ToolTipIcon.Info);
                        logEvent(msg);
                        updateMessages();
                        break;
                    // Called with the fourth InitAns character. A failure is logged under
                    // parseRawMode and does not reach the outer handler.
                    case "RAWMODE":
                        try
                        {
                        parseRawMode(MSG[1]);
                        }
                        catch(Exception ex) {
		            Log.debugError(ex, "parseRawMode");
        		}
                        break;
                    case "MODE":
                        logEvent(MSG[1]);
                        break;
                    // One specific alarm text switches the form to the no-link state. The beep and
                    // is_sound run only when the config value is the exact string "true", and
                    // timerUpdate_Tick then keeps beeping until timerSound_Tick clears the flag.
                    case "ALARM":
                        notifyTrayIcon.ShowBalloonTip(2000, "Авария", status, ToolTipIcon.Error);
                        if (MSG[1] == "Соединение прервано")
                        {
                            setNoMode();
                        }
                        if (Global.Config.allow_alarm == "true")
                        {
                            MessageBeep(BeepFlag.MB_ICONASTERISK);
                            is_sound = true;
                        }
                        logEvent(msg);
                        updateMessages();
                        break;
                    case "WARNING":
                        notifyTrayIcon.ShowBalloonTip(2000, "Предупреждение", status, ToolTipIcon.Warning);
                        logEvent(msg);
                        // This warning text, compared against the second part only, passes the
                        // BattQue2min state to ShutdownManager before the list is reloaded.
                        if (MSG[1] == "Низкое напряжение батареи")
                            ShutdownManager.onStateChange(ShutdownManager.States.BattQue2min);
                        updateMessages();
                        break;
                    // Cancel lines get the same prefixes that updateMessages adds when it lists
                    // them.
                    case "ALARM OFF":
                        notifyTrayIcon.ShowBalloonTip(2000, "Извещение", "Отмена аварии:" + status, ToolTipIcon.Info);
                        logEvent(msg);
                        updateMessages();
                        break;
                    case "WARNING OFF":
                        notifyTrayIcon.ShowBalloonTip(2000, "Извещение", "Отмена:" + status, ToolTipIcon.Info);
                        logEvent(msg);
                        updateMessages();
                        break;
                    case "NOM":
                        parserNom(MSG);
                        break;
                    case "INFO":
                        parseInfo(MSG);
                        break;
                    // Only the second part is passed on, so any colon parts after it are dropped.
                    case "BATTEST":
                        BatteryTestManager.parseBattest(MSG[1]);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.debugInfo("App.parserMSG - " + ex.ToString());
                Log.logError(string.Format("Ошибка обработки данных \"{0}\": {1}", msg, ex.Message),false);
            }
        }
        #endregion

        private void logEvent(string msg)
        {
        }

        /// <summary>
        /// Applies a flag string such as "EabDc": letters after 'E' are set on and letters after
        /// 'D' are set off. Letters before any 'E' or 'D' are set off because sign starts false.
        /// Here a and b go on and c goes off. Changes are staged with SetFlagOnCopy and applied
        /// together by applyCopy.
        /// </summary>
        private void parseFlags(string[] words)
        {
            // A string equal to the last one applied is skipped. setNoMode clears _oldFlags, so
            // the first string on a new link always applies.
            if (words[1] == _oldFlags)
                return;
            _oldFlags = words[1];

            bool sign = false;
            #region parse
            for (int i = 0; i < words[1].Length; i++) // проходимся по строке
            {
                char cur_char = words[1][i];
                switch (cur_char)
                {
                    case 'E': // run params
                        sign = true;
                        break;
                    case 'D': // clear params
                        sign = false;
                        break;
                    default: // fill params
                        Global.curConfigFlag.SetFlagOnCopy(cur_char, sign);
                        break;
                }
            }
            #endregion
            Global.curConfigFlag.applyCopy();
        }
    }
}
