/*
 * Polls a UPS over USB or a serial port and turns its replies into text messages and stored
 * events. RequestThread runs a background loop that reconnects when no link is open, trying USB
 * first and then serial ports in turn. Each pass sends either a command queued from outside or the
 * next command of a round-robin poll table, and two missing replies in a row drop the link.
 * Replies to queued commands go to CommandProccessor. Polled replies go to MessageParser, which
 * keeps the last mode, relay state, fault code and warning bits so it reports only changes, and
 * forwards other replies behind a fixed prefix.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.IO.Ports;
using System.Runtime;
using MyLibUsb;


namespace Ups_Service
{
    /// <summary>
    /// Holds the parser state shared by every polled reply; all members are static, so one UPS
    /// connection is assumed per process.
    /// </summary>
    public static class MessageParser
    {
        #region "Состояние"
        /// <summary>
        /// Last mode letter seen in a QMOD reply; '-' matches no valid letter, so after Init or a
        /// disconnect the next valid reply is always reported as a change.
        /// </summary>
        public static char MODE = '-';
        public static bool connectionState = false;
        public static bool usbState = false;
        #endregion


        #region "Информация для поиска"
        /// <summary>
        /// Set from the QMD reply: 1 or 3, or 0 when the phase digit is anything else;
        /// getNextCommand picks the three-phase table only when this is 3.
        /// </summary>
        public static int UpsInputPhase = 0;
        private static int UpsOutputPhase = 0;
        /// <summary>
        /// When true, getNextCommand skips QSKT1 and QSK1 in the poll cycle.
        /// </summary>
        public static bool Ups_No_relay = false;
        #endregion

        /// <summary>
        /// Fault code last reported from QFS; null means none, so the first code seen in mode 'F'
        /// is always reported.
        /// </summary>
        private static string alarm_code = null;
        private static char relay1State = '-';
        /// <summary>
        /// Field 11 of the last QGS reply, used to tell CommandProccessor whether it changed.
        /// </summary>
        private static string lastQGSFlags = "";

        /// <summary>
        /// Returns true when a non-null reply was handled or forwarded, and false for a null reply
        /// or when any step throws, since the catch below logs the exception instead of passing it
        /// on.
        /// </summary>
        public static bool Parse(string command, string message)
        {
            char[] buffer = new char[256];
            try
            {
                #region "ANSWER CODES"
                // A NAK reply skips the whole switch; below, it is still forwarded unchanged,
                // prefix included, when the command has an entry in _answer_codes.
                if ((message != null) && (message != "(NAK\r"))
                {
                    // Drops the leading character, the '(' that sendTestCommand checks for; an
                    // empty non-null message makes Remove throw, which ends in the catch and a
                    // false result.
                    message = message.Remove(0, 1);
                    message = message.Replace("\r", "");
                    switch (command)
                    {
                        case "QMD":
                            {
                                message = message.Replace("#", "");
                                // Fields are space-separated after '#' is removed; field 3 holds
                                // the phase digits at positions 0 and 2, e.g. "3/1" gives input 3,
                                // output 1, with Ups_No_relay true only if field 1 equals "30000".
                                string[] arr = message.Split(' ');
                                if (arr[3][0] == '1')
                                {
                                    UpsInputPhase = 1;
                                    if (((arr[1] == "6000") || (arr[1] == "10000"))) Ups_No_relay = true; else Ups_No_relay = false;
                                }
                                else
                                    if (arr[3][0] == '3')
                                {
                                    UpsInputPhase = 3;
                                    if (arr[3][2] == '3')
                                    {
                                        UpsOutputPhase = 3;
                                        Ups_No_relay = true;
                                    }
                                    else
                                        if (arr[3][2] == '1')
                                    {
                                        UpsOutputPhase = 1;
                                        if ((arr[1] == "30000")) Ups_No_relay = true; else Ups_No_relay = false;
                                    }
                                    else
                                    {
                                        UpsOutputPhase = 0;
                                        Ups_No_relay = false;
                                    }
                                }
                                else UpsInputPhase = 0;
                            }
                            break;

                        case "QMOD": //Учет текущего режима
                            {
                                message = message.Replace("\r", "");
                                // This equality test comes first, so a repeated mode returns
                                // before any validation or message; an empty reply throws here and
                                // is caught.
                                if (message[0] == MODE) return true; //Режим не изменился
                                // Accepts only a single ASCII letter; anything else is ignored
                                // without changing MODE.
                                if ((message.Length > 1) || (message[0] < 'A') || ((message[0] > 'Z') && (message[0] < 'a')) || (message[0] > 'z')) return true; //Некорректный ответ на QMOD
                                MainThread.addMessageToSend("RAWMODE:" + message);
                                MODE = message[0];
                                // message now holds the mode text, not the reply, so the RAWMODE
                                // line above is the only place the raw letter is sent.
                                message = Messages.getMode(MODE);
                                // CommandProccessor may handle the change itself; only when it
                                // returns false is the mode text sent and stored.
                                bool res = CommandProccessor.onModeChanged(MODE, message);
                                if (!res)
                                    if ((message != null) && (message != ""))
                                    {
                                        MainThread.addMessageToSend(message);
                                        if (useDatabase) SQLiteAdapter.InsertEvent(message);
                                    }
                                // Clearing the fault code makes a later QFS report the same code
                                // again after the mode leaves and re-enters 'F'.
                                alarm_code = null;
                            }
                            return true;

                        case "QSK1": //Управляемый выход
                            {
                                // Reports only a change from the last known state; the reply is
                                // still forwarded as "RELAY1:" after the break.
                                if (message[0] != relay1State)
                                {
                                    string s = "";
                                    if (message[0] == '0')
                                    {
                                        if (CommandProccessor.cmdRelayOff)
                                            s = "WARNING:Управляемый выход выключен по команде ПЭВМ";
                                        else
                                            s = "WARNING:Управляемый выход выключен";
                                        // The command flags are one-shot: they change the wording
                                        // of the next matching change and are then cleared.
                                        CommandProccessor.cmdRelayOff = false;
                                        relay1State = '0';
                                    }
                                    else
                                        if (message[0] == '1')
                                    {
                                        if (CommandProccessor.cmdRelayOn)
                                            s = "MSG:Управляемый выход включен по команде ПЭВМ";
                                        else
                                            s = "MSG:Управляемый выход включен";
                                        CommandProccessor.cmdRelayOn = false;
                                        relay1State = '1';
                                    }
                                    else
                                    {
                                        // relay1State is left unchanged here, so the same unknown
                                        // character is logged again on every poll.
                                        Log.logError("Неизвестное состояние управляемой розетки: " + message[0].ToString());
                                    }
                                    if (s.Length > 0)
                                    {
                                        MainThread.addMessageToSend(s);
                                        if (useDatabase) SQLiteAdapter.InsertEvent(s);
                                    }
                                }
                            }
                            break;

                        case "QFS":
                            {
                                string[] arr = message.Split(' ');
                                if ((MODE == 'F'))
                                {
                                    // Only a new code is reported; a repeated code in the same
                                    // fault episode stays silent.
                                    if (alarm_code != arr[0])
                                    {
                                        alarm_code = arr[0];
                                        // A non-numeric code makes this throw after alarm_code was
                                        // already updated, so that code is not reported on later
                                        // polls either.
                                        int alarm_no = Convert.ToInt32(alarm_code);
                                        // An empty text from Messages.getFault means nothing is
                                        // sent or stored.
                                        if ((message = Messages.getFault(alarm_code)) != "")
                                        {
                                            MainThread.addMessageToSend(message);
                                            if (useDatabase)
                                            {
                                                SQLiteAdapter.InsertEvent(message);
                                            }
                                        }
                                    }
                                }
                            }
                            return true;

                        case "QWS":
                            {
                                buffer = message.ToCharArray();
                                string s = "";
                                // Compares the first 64 characters with the saved flag bytes; a
                                // reply shorter than that throws part-way, after the earlier flags
                                // were already updated.
                                for (int i = 0; i < 64; i++)
                                {
                                    // Subtracting 48 maps '0' to 0 and '1' to 1, matching the
                                    // zeros that Init and onDisconnect write.
                                    if (current_flags[i] != (byte)(buffer[i] - 48))
                                    {
                                        s = "";
                                        if (buffer[i] == '1')
                                        {
                                            // Bit 14 raises a warning only when
                                            // CommandProccessor.cmdSwitchOff was not set, and the
                                            // flag is cleared either way.
                                            if (i == 14)
                                            {
                                                if (!CommandProccessor.cmdSwitchOff) s = "WARNING:Дистанционное выключение по команде AS/400";
                                                CommandProccessor.cmdSwitchOff = false;
                                            }
                                            else if ((i == 0) || (i == 55))
                                            {
                                                // For bits 0 and 55 CommandProccessor decides first;
                                                // the warning text is used only when it returns
                                                // false.
                                                bool res = CommandProccessor.onQWSChange(i, true, Messages.getWarning(i));
                                                if (!res) s = Messages.getWarning(i);
                                            }
                                            else
                                            {
                                                s = Messages.getWarning(i);
                                            }
                                        }
                                        else
                                            if (buffer[i] == '0')
                                        {
                                            if ((i == 0) || (i == 55))
                                            {
                                                // A cleared bit uses text index i + 70, e.g. bit 5
                                                // rising gives getWarning(5) and falling gives
                                                // getWarning(75).
                                                bool res = CommandProccessor.onQWSChange(i, false, Messages.getWarning(i + 70));
                                                if (!res) s = Messages.getWarning(i + 70);
                                            }
                                            else
                                            {
                                                s = Messages.getWarning(i + 70);
                                            }
                                        }
                                        if (s.Length > 0)
                                        {
                                            MainThread.addMessageToSend(s);
                                            if (useDatabase)
                                            {
                                                SQLiteAdapter.InsertEvent(s);
                                            }
                                        }
                                        // Any character other than '0' or '1' produces no message
                                        // but is still stored as its code minus 48, so a later '0'
                                        // or '1' counts as a change.
                                        current_flags[i] = (byte)(buffer[i] - 48);
                                    }
                                }
                                // Called after every QWS reply that got this far, whether or not
                                // any bit changed.
                                CommandProccessor.onQWS();
                            }
                            return true;

                        case "QGS":
                            {
                                onQGS(message);
                            }
                            break;
                    }
                }
                // Reached by QMD, QSK1, QGS, unlisted commands and NAK replies, since the other
                // cases return early; e.g. polled QRI with "(220.0\r" sends "NOM:220.0".
                if (message != null)
                {
                    string send_message = (_answer_codes.ContainsKey(command) ? _answer_codes[command] : null);
                    if (send_message != null)
                        MainThread.addMessageToSend(send_message + message);
                    return true;
                }
                #endregion
            }
            catch (Exception ex)
            {
                Log.logError(ex, "Ошибка разбора ответа на " + command);
            }
            return false;
        }//Parse

        /// <summary>
        /// Field 11 of a QGS reply is passed to CommandProccessor as changed or unchanged; replies
        /// with fewer than 12 fields are ignored.
        /// </summary>
        private static void onQGS(string message)
        {
            string[] arr = message.Split(' ');
            if (arr.Length > 11)
            {
                if (arr[11] != lastQGSFlags)
                {
                    lastQGSFlags = arr[11];
                    CommandProccessor.onQGSChange(lastQGSFlags);
                }
                else
                {
                    CommandProccessor.onQGSNoChange(arr[11]);
                }
            }
        }

        #region "User Methods"
        private static Dictionary<string, string> _answer_codes = new Dictionary<string, string>();

        /// <summary>
        /// Must run before Parse, because forwarding depends on this table; Clear first keeps a
        /// repeated Init from throwing on duplicate keys.
        /// </summary>
        public static void Init()
        {
            #region "Инициализация ответов"
            _answer_codes.Clear();
            _answer_codes.Add("QMD", "INFO:");
            _answer_codes.Add("QRI", "NOM:");
            _answer_codes.Add("QBYV", "U:");
            _answer_codes.Add("QBYF", "F:");
            _answer_codes.Add("QHE", "HE:");
            _answer_codes.Add("QFLAG", "FLAG:");
            _answer_codes.Add("QSKT1", "T_RELAY1:");
            _answer_codes.Add("QBV", "QBV:");
            _answer_codes.Add("QMOD", "MODE:");
            _answer_codes.Add("QSK1", "RELAY1:");
            _answer_codes.Add("Q3PV", "MEAS_3PH_IV:");
            _answer_codes.Add("Q3OV", "MEAS_3PH_OV:");
            _answer_codes.Add("Q3OC", "MEAS_3PH_OC:");
            _answer_codes.Add("Q3LD", "MEAS_3PH_LD:");
            _answer_codes.Add("Q3YV", "MEAS_3PH_BV:");
            _answer_codes.Add("QYF", "MEAS_3PH_BF:");
            _answer_codes.Add("QGS", "MEASURE:");
            _answer_codes.Add("QBTAH", "QBTAH:");
            #endregion

            #region "Сброс состояния аварийных и предупредительных сигналов"
            MODE = '-';
            // With all flags at zero, every warning bit that is '1' in the next QWS reply is
            // reported again.
            Array.Clear(current_flags, 0, current_flags.Length);
            #endregion
        }

        /// <summary>
        /// Sets the state that onDisconnect checks, so only a link opened here can later raise the
        /// lost-connection alarm.
        /// </summary>
        public static void onConnect(bool isUsb)
        {
            string com = isUsb ? "USB:ON" : "RS:ON";
            connectionState = true;
            usbState = isUsb;
            MainThread.addMessageToSend("MSG:Соединение установлено");
            MainThread.addMessageToSend(com);
            if (useDatabase) SQLiteAdapter.InsertEvent("MSG:Соединение установлено");
        }

        public static void onDisconnect()
        {
            if (!connectionState) return;//неудачная проба порта без связи - не потеря связи
            MainThread.addMessageToSend("ALARM:Соединение прервано");
            if (useDatabase) SQLiteAdapter.InsertEvent("ALARM:Соединение прервано");
            connectionState = false;
            // Resetting MODE and the flags makes the first replies after a reconnect report the
            // current mode and warnings again.
            MODE = '-';
            Array.Clear(current_flags, 0, current_flags.Length);
        }

        /// <summary>
        /// One byte per QWS position, 0 or 1 for valid replies; only the first 64 entries are
        /// compared.
        /// </summary>
        private static byte[] current_flags = new byte[256];

        private static bool useDatabase = true;

        #endregion
    }

    #region "Main thread to response for data request"
    /// <summary>
    /// Owns the polling thread, the command queue and the USB and serial links; all state is
    /// static.
    /// </summary>
    public static class RequestThread
    {
        /// <summary>
        /// 0 means idle; Loop sets 3 on exit, which Stop waits for after writing 2.
        /// </summary>
        private static int _runState = 0;//1- start, 2- stop, 3- stopped
        private static Thread _tread = null;

        private static bool _isUsbConnected = false; //подключено ли USB устройство
        private static Queue<string> _commands = new Queue<string>(); //очередь принятых сервером команд
        private static Thread _comThread;//для чтения пришедших сообщюений из порта

        private static bool _isUsbAvailable = false; //USB устройство может быть открыто

        private static byte[] usb_buffer = new byte[1024];

        /// <summary>
        /// Last line read by ComReadCycle; ComCycle sets it to "" before sending and waits until it
        /// becomes non-empty again.
        /// </summary>
        private static string comData = "";
        private static object comDataLocker = new object();

        /// <summary>
        /// Poll table for three-phase units (20 commands); the single-phase table below omits the
        /// five Q3 measurement commands.
        /// </summary>
        private static string[] commands3F = new string[]{"QMD", "QRI", "QBYV", "QBYF", "QHE",
                                                          "QFLAG", "QSKT1", "QBV", "QMOD", "QSK1", "QWS",
                                                          "Q3PV", "Q3OV", "Q3OC", "Q3LD", "Q3YV", "QYF",
                                                          "QGS", "QFS", "QBTAH"};
        private static string[] commands1F = new string[]{"QMD", "QRI", "QBYV", "QBYF", "QHE",
                                                          "QFLAG", "QSKT1", "QBV", "QMOD", "QSK1", "QWS", 
                                                          "QYF",
                                                          "QGS", "QFS", "QBTAH"};

        /// <summary>
        /// Shared by both tables; getNextCommand wraps it to 0 when it passes the end of the table
        /// in use.
        /// </summary>
        private static int cmd_index = 0;

        /// <summary>
        /// Ignored while already running; Init resets the parser and USB library before the
        /// background thread starts.
        /// </summary>
        public static void Start()
        {
            if (_runState == 1) return;
            Init();
            _runState = 1;
            _tread = new Thread(LoopStarter);
            _tread.IsBackground = true;
            _tread.Start();
        }

        public static void Stop()
        {
            if (_runState == 0) return;
            _runState = 2; //Остановить
            // Waits up to 50 × 100 ms = 5 s for Loop to finish its current pass and set 3, then
            // aborts the thread.
            int i = 50;
            while ((i > 0) && (_runState == 2))
            {
                Thread.Sleep(100);
                i--;
            }
            if (_runState == 2) _tread.Abort();
            _runState = 0;
            // USB is closed before MyUsb.Exit, and the serial reader is aborted before its port is
            // closed.
            if (_isUsbConnected) MyUsb.Close();
            MyUsb.Exit();
            if (MyComPort.IsOpen())
            {
                try
                {
                    _comThread.Abort();
                }
                catch { }
                MyComPort.ClosePortSync();
            }
        }

        public static void AddCommand(string cmd)
        {
            lock (_commands)
            {
                _commands.Enqueue(cmd);
            }
        }

        /// <summary>
        /// A non-zero result from MyUsb.Init leaves USB unavailable, so connectUsb refuses and only
        /// serial ports are tried.
        /// </summary>
        public static void Init()
        {
            MessageParser.Init();
            int result = MyUsb.Init();
            _isUsbAvailable = (result == 0);
            if (result != 0)
            {
                if (Log.LogLevel > 0) Log.logError("Usb init error:" + result.ToString());
            }
        }


        /// <summary>
        /// Restarts Loop after any ordinary exception while the state is still 1; a normal return
        /// or a thread abort ends the thread.
        /// </summary>
        public static void LoopStarter()
        {
            while (true)
            {
                if (_runState != 1) break;
                try
                {
                    Loop();
                    break;
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception x)
                {
                    Log.logError(x, "RequestThread.Loop");
                }
            }
        }


        /// <summary>
        /// Returns the next poll command in round-robin order, skipping the relay commands when
        /// Ups_No_relay is set; e.g. single-phase with index 6 skips QSKT1 and returns QBV, leaving
        /// the index at 8.
        /// </summary>
        private static string getNextCommand()
        {
            string[] commandsTable = (MessageParser.UpsInputPhase == 3 ? commands3F : commands1F);
            while (true)
            {
                if (cmd_index >= commandsTable.Length) cmd_index = 0;
                // The table always holds commands other than the two relay ones, so this skip loop
                // ends.
                if (!(
                        (MessageParser.Ups_No_relay == true) && ((commandsTable[cmd_index] == "QSKT1") || (commandsTable[cmd_index] == "QSK1"))
                    )
                    ) break;
                cmd_index++;
            }
            string result = commandsTable[cmd_index];
            cmd_index++;
            return result;
        }
        /// <summary>
        /// Each pass sleeps, reconnects if needed, sends one command and routes its reply; it runs
        /// until Stop changes _runState.
        /// </summary>
        public static void Loop()
        {
            int delay = 200;
            bool cmd_from_queue = false;
            int cycles_error = 0;
            while (_runState == 1)
            {
                Thread.Sleep(delay);
                //Это код попытки переподключиться
                if (!_isUsbConnected && !MyComPort.IsOpen())
                {//Устройство не подключено
                    tryConnect();
                }//if isConnected
                if (!_isUsbConnected && !MyComPort.IsOpen())
                {
                    // Without a link the pass repeats at one-second intervals, retrying tryConnect
                    // each time; once connected it polls every 200 ms.
                    if (delay < 1000) delay = 1000;
                    continue;
                }
                else
                {
                    if (delay > 200) delay = 200;
                }

                string cmd;
                // Queued commands always go before polling, so a long queue delays the regular
                // poll.
                if (_commands.Count > 0)
                {//Сначало обрабатываем команды запросов с TCP порта
                    lock (_commands)
                    {
                        cmd = _commands.Dequeue();
                    }
                    cmd_from_queue = true;
                    if (Log.LogLevel > 1) Log.logError("Command sent:" + cmd);
                }
                else
                {//Если запросов нет - опрашиваем ИБП сами
                    cmd = getNextCommand();
                    cmd_from_queue = false;
                }

                string answer = null;

                if (_isUsbConnected)
                {
                    answer = UsbCycle(cmd);
                }
                else if (MyComPort.IsOpen())
                {
                    answer = ComCycle(cmd);
                }

                if ((answer != null))
                {
                    cycles_error = 0;
                    // Queued replies go unparsed to CommandProccessor and back to the requester as
                    // "CMD:answer=", with trailing CR and LF removed.
                    if (cmd_from_queue)
                    {
                        if (Log.LogLevel > 0) Log.logError("Cmd answer:" + answer);
                        CommandProccessor.ParseCommand(cmd, answer);
                        MainThread.addCommandAnswer(String.Format("{0}:{1}=", cmd, answer.TrimEnd(new char[] { '\r', '\n' })));
                    }
                    else //Если команда не прешла с порта
                    {
                        if (answer != null) MessageParser.Parse(cmd, answer);
                    }
                }
                else
                {
                    if (Log.LogLevel > 0) Log.logError("No answer");
                    cycles_error++;
                    // Two missing replies in a row close the link; onDisconnect then raises the
                    // alarm and the next pass tries to reconnect.
                    if (cycles_error >= 2)
                    {
                        cycles_error = 0;
                        if (_isUsbConnected) disconnectUsb();
                        if (MyComPort.IsOpen()) disconnectCom();
                    }
                }//if
            }//while
            // Signals Stop that the loop ended by itself, so no abort is needed.
            _runState = 3;
        }//Loop

        #region "Connection methods"
        /// <summary>
        /// A link counts as valid when the QMD reply is non-empty and starts with '('; the reply is
        /// not parsed here, so phase data waits for the polled QMD.
        /// </summary>
        private static bool sendTestCommand(bool usb)
        {
            string reply = usb ? UsbCycle("QMD")
                               : ComCycle("QMD");
            if (string.IsNullOrEmpty(reply)) return false;
            if (reply[0] != '(') return false;
            return true;
        }


        /// <summary>
        /// Tries USB first, then serial ports; a COM port that opens but fails the test is closed
        /// and the next port is chosen, for at most five ports per call.
        /// </summary>
        private static void tryConnect()
        {
            bool success = false;
            if (!_isUsbConnected) success = connectUsb();
            if (success)
                if (!sendTestCommand(true))
                {
                    if (Log.LogLevel > 0) Log.logError("Неверный ответ на команду USB");
                    // connectionState is still false at this point, so onDisconnect inside this
                    // call sends no alarm.
                    disconnectUsb();
                    success = false;
                }
                else
                {
                    MessageParser.onConnect(true);
                    return;
                }


            if (!success && !MyComPort.IsOpen())
            {//Использовать Com порт
                int maxCount = 5;
                while (maxCount > 0)
                {
                    success = connectCom();
                    if (success)
                    {
                        if (!sendTestCommand(false))
                        {
                            Log.logError("Неверный ответ на команду COM");
                            disconnectCom();
                            MyComPort.NextPort();
                            // Once NextPort wraps past the last port, the call returns and the
                            // next Loop pass starts again with USB.
                            if (MyComPort._isReseted == true) return;
                            if (maxCount > 0)
                            {
                                maxCount--;
                                success = false;
                                continue;
                            }
                        }
                        else
                        {
                            MessageParser.onConnect(false);
                            return;
                        }
                    }//if
                    else return;
                }//while
            }
        }//tryConnect

        #endregion

        #region "Usb methods"

        /// <summary>
        /// Sends a command over USB in 8-byte blocks ending with CR, then reads one reply; returns
        /// null on a read error or when not connected.
        /// </summary>
        private static string UsbCycle(string cmd)
        {
            if (!_isUsbConnected) return null;
            int cmdLen = Encoding.ASCII.GetByteCount(cmd);
            Array.Copy(Encoding.ASCII.GetBytes(cmd), usb_buffer, cmdLen);
            usb_buffer[cmdLen] = 0x0D;
            cmdLen++;
            // Rounds the length up to whole 8-byte blocks: "QMOD" plus CR is 5 bytes, so (4/8 + 1)
            // × 8 = 8; a 9-byte command needs 16.
            int n = ((cmdLen - 1) / 8 + 1) * 8; //Количество команд, в каждой по 8 байт.
            int offset = 0;

            while (n > 0)
            {
                // Bytes past the CR are zero because the buffer is cleared after each use, so the
                // last block is zero-padded.
                int rv = MyUsb.Write(usb_buffer, 8, offset); //Первый символ - [0]
                if (rv < 0)
                {
                    if (Log.LogLevel > 0) Log.logError("error while writing to usb:" + rv.ToString());
                    disconnectUsb();
                    return null;
                }
                offset += rv;
                n -= rv;
            }
            // Clearing the sent bytes keeps the padding zero for the next command and keeps old
            // data out of the reply.
            Array.Clear(usb_buffer, 0, cmdLen + 1);
            if (Log.LogLevel > 1) Log.logError("Usb sent:" + cmd);
            
            int transferred = 0;
            try
            {
                transferred = MyUsb.Read(usb_buffer);
            }
            catch (Exception x)
            {
                if (Log.LogLevel > 0) Log.logError("error while reading usb:" + x.ToString());
                return null;
            }
            // Trailing zero bytes are padding from the read, so they are trimmed before decoding.
            while (transferred > 0)
            {
                if (usb_buffer[transferred - 1] == 0) transferred--;
                else break;
            }

            string result = Encoding.ASCII.GetString(usb_buffer, 0, transferred);
            Array.Clear(usb_buffer, 0, transferred);
            if (Log.LogLevel > 1) Log.logError("Usb received:" + result);
            return result;
        }//UsbCycle

        #endregion

        #region "com methods"
        private static bool _isComReadError = false;//Флаг заставляет подтвердить открытие порта
        
        /// <summary>
        /// Runs on its own thread: waits for the port to open, then stores each received line in
        /// comData; an abort ends it, other errors are logged and reading resumes after 500 ms.
        /// </summary>
        private static void ComReadCycle()
        {
            while (true)
            {
                while (!MyComPort.IsOpen())
                {
                    Thread.Sleep(100);
                }
                if (Log.LogLevel > 0) Log.logError("ComReadCycle started");
                try
                {
                    while (true)
                    {
                        // NewLine is "\r", so the line arrives without its CR; with the 5 s
                        // ReadTimeout a silent port throws here and lands in the general catch.
                        string data = MyComPort.Port.ReadLine();
                        lock (comDataLocker)
                        {
                            comData = data;
                        }
                        _isComReadError = false;
                    }//while не закрыт порт
                }
                catch (ThreadAbortException)
                {//Вышли по закрытию порта
                    break;
                }
                catch (Exception x)
                {//Другие ошибки - возможно некорректность ответа
                    _isComReadError = true;
                    if (Log.LogLevel > 0) Log.logError(x, "ComReadCycle");
                    Thread.Sleep(500);
                }
            }//while (true)
        }

        /// <summary>
        /// Sends one command over the serial port and waits for the reader thread to supply a line;
        /// a failed write closes the port.
        /// </summary>
        private static string ComCycle(string cmd)
        {
            if (!MyComPort.IsOpen()) return null;
            // Clearing before the write makes a line stored from an earlier command count as no
            // reply.
            comData = "";
            if (Log.LogLevel > 1) Log.logError("Send to port:" + cmd);
            try
            {
                MyComPort.Port.WriteLine(cmd);
            }
            catch
            {
                disconnectCom();
                return null;
            }
            // Checks every 200 ms; after 50 empty checks the 51st returns null, so a silent UPS
            // costs about 10.2 s.
            int i = 50;
            while (true)
            {
                Thread.Sleep(200);
                string s;
                lock (comDataLocker)
                {
                    s = comData;
                }
                if (i <= 0) return null;
                i--;
                if (s == "") continue;
                if (Log.LogLevel > 1) Log.logError("data readed:" + s);
                return s;
            }//while
        }

        #endregion

        /// <summary>
        /// Opens USB only when MyUsb.Init succeeded; any open exception leaves the link marked
        /// closed.
        /// </summary>
        private static bool connectUsb()
        {
            if (!_isUsbAvailable) return false;
            try
            {
                MyUsb.Open();
                _isUsbConnected = true;
                Log.logError("USB connected");
                return true;
            }
            catch (Exception x)
            {
                _isUsbConnected = false;
                if (Log.LogLevel > 1) Log.logError("Usb open error:" + x.ToString());
                return false;
            }
        }
        /// <summary>
        /// Reports the loss before closing, and marks USB closed even if Close throws.
        /// </summary>
        private static void disconnectUsb()
        {
            Log.logError("Usb disconnected");
            MessageParser.onDisconnect();
            try
            {
                MyUsb.Close();
            }
            catch
            {
                //Ignore errors on close
            }
            _isUsbConnected = false;
        }

        private static bool connectCom()
        {
            bool result = MyComPort.OpenPort();
            if (result)
            {//Порт открыт
                Log.logError("Com port connected " + MyComPort.Port.PortName);
                // A new reader thread is started for each opened port, and disconnectCom aborts
                // it.
                _comThread = new Thread(ComReadCycle);
                _comThread.Start();
            }
            return result;
        }

        private static void disconnectCom()
        {
            Log.logError("Com port disconnected");
            // Aborting the reader before closing ends it through its ThreadAbortException branch;
            // closing first would send it back to waiting for an open port, leaving it alive
            // beside the next thread.
            _comThread.Abort();
            MyComPort.ClosePortSync();
            MessageParser.onDisconnect();
        }
    }//RequestThread class
    #endregion

    #region "Serial port handler class"
    /// <summary>
    /// Keeps one SerialPort and the index of the port name being tried, which carries over between
    /// attempts so the search resumes where it stopped.
    /// </summary>
    static class MyComPort
    {
        static public int _baundrate = 2400;
        static private SerialPort _port = null;
        /// <summary>
        /// Index into SerialPort.GetPortNames, not a COM number.
        /// </summary>
        static private int _ComPortNum = 0;//COM1 == 0
        static public bool _isReseted = false; //Флаг перезапуска поиска порта

        public static SerialPort Port
        {
            get
            {
                return _port;
            }
        }

        /// <summary>
        /// Returns true at once if a port is already open; otherwise it searches from the current
        /// index.
        /// </summary>
        public static bool OpenPort()
        {
            if (_port != null && _port.IsOpen)
                return true;
            try
            {
                return findComPort();
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception x)
            {
                Log.logError(x, "OpenPort");
                return false;
            }
        }//OpenPort

        /// <summary>
        /// Returns false if nothing is open; otherwise it waits up to 5 s for IsOpen to turn false,
        /// then disposes and forgets the port.
        /// </summary>
        public static bool ClosePortSync()
        {
            if ((_port == null) || !_port.IsOpen) return false;
            try
            {
                _port.Close();
                int i = 50;
                while ((i-- > 0) && (_port.IsOpen))
                {
                    Thread.Sleep(100);
                }
                _port.Dispose();
                _port = null;
            }
            catch (Exception x)
            {
                Log.logError(x, "ClosePortSync");
                return false;
            }
            return true;
        }//ClosePortSync

        /// <summary>
        /// Moves to the next port name; wrapping past the end, or failing to list ports, sets
        /// _isReseted so tryConnect stops trying serial ports for this call.
        /// </summary>
        public static void NextPort()
        {
            _isReseted = false;
            _ComPortNum++;
            string[] list;
            try
            {
                list = SerialPort.GetPortNames();
            }
            catch
            {
                _isReseted = true;
                return;//COM Не поддерживается - перейти на USB
            }
            if (_ComPortNum >= list.Length)
            {
                _ComPortNum = 0;
                _isReseted = true;
                if (Log.LogLevel > 0)
                {
                    Log.logError("NextPort reseted");
                }
            }
        }//NextPort

        public static bool IsOpen()
        {
            return ((_port != null) && _port.IsOpen);
        }//IsOpen

        /// <summary>
        /// Disposes any earlier port first, then opens at 2400 baud, 8 data bits, no parity, one
        /// stop bit.
        /// </summary>
        private static bool opencomport(string portname)
        {
            if (_port != null)
            {
                try
                {
                    _port.Dispose();
                    _port = null;
                }
                catch { }
            }
            try
            {
                _port = new SerialPort();
                _port.BaudRate = _baundrate;
                _port.StopBits = StopBits.One;
                _port.Parity = Parity.None;
                _port.DataBits = 8;
                _port.ReadTimeout = 5000;
                _port.WriteTimeout = 200;
                _port.ReadBufferSize = 1024;
                // CR framing: WriteLine appends "\r" to each command and ReadLine splits replies
                // on it.
                _port.NewLine = "\r";
                _port.PortName = portname;
                _port.DataReceived += onReceive;
                _port.Open();
                return true;
            }
            catch (Exception x)
            {
                if (Log.LogLevel > 0) Log.logError(x, "Ошибка открытия порта");
                return false;
            }
        }//opencomport

        /// <summary>
        /// Tries port names from the current index and wraps to the start; returns false if none
        /// opens or none exist.
        /// </summary>
        private static bool findComPort()
        {
            string[] list;
            try
            {
                list = SerialPort.GetPortNames();
            }
            catch (Exception x)
            {
                Log.logError(x, "findComPort");
                return false;
            }
            int end = list.Length;
            if (end == 0) return false;
            // The loop runs length + 1 times: with 3 ports starting at index 1 it tries 1, 2, 0
            // and then 1 again.
            while (end-- >= 0)
            {
                if (_ComPortNum >= list.Length)
                {
                    _ComPortNum = 0;
                }
                if (opencomport(list[_ComPortNum]))
                {
                    if (Log.LogLevel > 0) Log.logError(String.Format("Port {0} opened", list[_ComPortNum]));
                    return true;
                }
                _ComPortNum++;
                Thread.Sleep(100);
            }
            return false;
        }//findComPort

        /// <summary>
        /// Signature for an optional listener told which port received data.
        /// </summary>
        public delegate void dDataReceived(SerialPort port);

        public static dDataReceived whenDataReceived;

        /// <summary>
        /// Passes DataReceived events to whenDataReceived when one is set, skipping end-of-file
        /// events and senders that are not a SerialPort, and logs any exception the listener
        /// throws.
        /// </summary>
        private static void onReceive(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                if (whenDataReceived == null)
                {
                    Log.logError("whenDataReceived == null");
                    return;
                }

                if (e.EventType == SerialData.Eof) return;

                if (sender == null)
                {
                    Log.logError("ComPort:onReceive : sender is null");
                    return;
                }
                if (!((sender is SerialPort)))
                {
                    Log.logError("ComPort:onReceive : sender is " + sender.GetType().ToString());
                    return;
                }
                whenDataReceived?.Invoke(sender as SerialPort);
            }
            catch (Exception x)
            {
                Log.logError(x, "MyComPort.OnReceive");
            }
        }//onReceive
    }//MyComPort
    #endregion
}
