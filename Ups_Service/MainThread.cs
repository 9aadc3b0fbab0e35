/*
 * Polls a UPS over either a USB HID device or a serial port found by probing, and turns each reply
 * into tagged text messages queued in ServiceAdapter, which are also stored as events through
 * SQLiteAdapter when enabled. Start launches two threads: a polling loop that runs a connection
 * state machine and cycles through the commands array, and an application thread that serves
 * requests read from ServiceAdapter. Replies arrive on the serial DataReceived handler or the HID
 * data event; both append to message_usb and set message_recived once a carriage return arrives.
 * Application commands are kept apart from polling by the _cmdState handshake, so only one
 * exchange uses the link at a time. Init must run before Start, because both threads use the port
 * objects it creates.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Timers;
using System.Threading;
using System.IO.Pipes;
using UsbLibrary;

namespace Ups_Service {
    /// <summary>
    /// All state is static and shared by the two worker threads and the device event handlers; only
    /// _cmdState and isRunning are declared volatile.
    /// </summary>
    public static class MainThread {
        /// <summary>
        /// Created once in Init, then opened and closed repeatedly by the polling loop as it probes
        /// ports; its DataReceived handler only takes data while no USB device is present.
        /// </summary>
        private static SerialPort myserial;
        private static Thread thread_req;
        private static Thread thread_command;
        private static UsbHidPort usbHidPort1;
        /// <summary>
        /// Reply accumulator shared by both receive handlers, send_command (which empties it before
        /// each send), the polling loop and doCommand; message_recived marks it as holding a full
        /// line.
        /// </summary>
        private static string message_usb;

        /// <summary>
        /// Handshake between ReadFromApplicationThread and the polling loop: None while idle, Req
        /// when the application asks, ReqAck once polling finishes a reply, Running while doCommand
        /// owns the link.
        /// </summary>
        private static volatile CmdState _cmdState = CmdState.None;

        private enum CmdState { 
            None,
            Req,
            ReqAck,
            Running
        };

        /// <summary>
        /// Last single-letter mode reported by QMOD, '-' while unknown; reset on every connect
        /// attempt so the first QMOD reply after a reconnect is always posted, and 'F' enables
        /// fault reporting in QFS.
        /// </summary>
        private static char MODE = '-';
        private static bool message_recived = false;
        /// <summary>
        /// Set from the QMD reply to 1, 3 or 0; any value other than 3 makes the work state skip
        /// the three-phase measurement queries. Reset to 0 when the HID device arrives.
        /// </summary>
        private static int UpsInputPhase = 0;
        private static int UpsOutputPhase = 0;

        /// <summary>
        /// When true, the work state skips QSKT1 and QSK1 without sending them; QMD parsing sets it
        /// from the rating field and the phase layout.
        /// </summary>
        private static bool Ups_No_relay = false;
        /// <summary>
        /// Last fault code posted from QFS; cleared on a mode change and on device arrival so the
        /// same code can be posted again.
        /// </summary>
        private static String alarm_code=null;
        /// <summary>
        /// Selects the transport: true routes send_command through the HID device, makes the serial
        /// handler ignore input and shortens the polling sleeps. Removal events and a failed HID
        /// send set it to false.
        /// </summary>
        private static bool usb_present = false;
        /// <summary>
        /// Index into the latest GetPortNames list for the port being probed; advanced after each
        /// failed handshake and wrapped back to 0.
        /// </summary>
        private static int number_port = 0;
        /// <summary>
        /// "USB:ON" or "RS:ON", set by send_command for the transport it used and announced to the
        /// application when a connection is made.
        /// </summary>
        private static String work_interface = "";

        /// <summary>
        /// Polled in order by the work state through index j, and commands[0] doubles as the
        /// handshake query while connecting. Parallel to pipe_named, so both arrays must keep the
        /// same length and order.
        /// </summary>
        private static String[] commands={
                                        "QMD","QRI","QBYV","QBYF","QHE","QFLAG","QSKT1","QBV","QMOD","QSK1","QWS","Q3PV",
                                        "Q3OV","Q3OC","Q3LD","Q3YV","QYF","QGS","QFS","QBTAH"};

        /// <summary>
        /// Prefix put in front of the reply to commands[j] before it is queued. The two null
        /// entries line up with QWS and QFS, whose cases in read_message return before any prefix
        /// is used.
        /// </summary>
        private static String[] pipe_named={
            "INFO:",
            "NOM:",
            "U:",
            "F:",
            "HE:",
            "FLAG:",
            "T_RELAY1:",
            "QBV:",
            "MODE:",
            "RELAY1:",
            null,
            "MEAS_3PH_IV:",
            "MEAS_3PH_OV:",
            "MEAS_3PH_OC:",
            "MEAS_3PH_LD:",
            "MEAS_3PH_BV:",
            "MEAS_3PH_BF:",
            "MEASURE:",
            null, 
            "QBTAH:"
        };




        private static String portName = "";

        /// <summary>
        /// Last digit seen for each QWS status position; only the first 64 are used. Cleared on
        /// each connect attempt, so every position that reads '1' after a reconnect is reported
        /// again.
        /// </summary>
        private static byte[] current_flags = new byte[256];

        /// <summary>
        /// Set true by Start; gates every SQLiteAdapter.InsertEvent call and is reported as the
        /// third character of the hello message.
        /// </summary>
        private static bool useDatabase=false;

        /// <summary>
        /// Makes the phase-specific warning and fault texts load at most once per process, on the
        /// first QMD reply that names one or three input phases.
        /// </summary>
        private static bool messagesReloaded = false;

        /// <summary>
        /// Cleared by Stop so the catch blocks of both worker loops exit instead of retrying.
        /// </summary>
        private static volatile bool isRunning = true;

        /// <summary>
        /// Last QSK1 digit; it starts as '-', so the first '0' or '1' reported always produces an
        /// event.
        /// </summary>
        private static char relay1State = '-';


        /// <summary>
        /// Creates the serial port and the HID port and wires their events. An exception is logged,
        /// not rethrown, and leaves the objects not yet created null.
        /// </summary>
        public static void Init() {
            try {
                myserial = new SerialPort();
                myserial.DataReceived+=new SerialDataReceivedEventHandler(DataReceivedHandler);
                Messages.Init();
                usbHidPort1 = new UsbHidPort();
                // Only a device matching this vendor and product id pair raises the Specified
                // events that set and clear usb_present.
                usbHidPort1.ProductId=0x5161;
                usbHidPort1.VendorId=0x0665;
                usbHidPort1.OnSpecifiedDeviceRemoved += new EventHandler(usbHidPort1_OnSpecifiedDeviceRemoved);
                usbHidPort1.OnDeviceArrived += new EventHandler(usbHidPort1_OnDeviceArrived);
                usbHidPort1.OnDeviceRemoved += new EventHandler(usbHidPort1_OnDeviceRemoved);
                usbHidPort1.OnDataRecieved += new DataRecievedEventHandler(usbHidPort1_OnDataRecieved);
                usbHidPort1.OnSpecifiedDeviceArrived += new EventHandler(usbHidPort1_OnSpecifiedDeviceArrived);
                usbHidPort1.OnDataSend += new EventHandler(usbHidPort1_OnDataSend);

            }
            catch (Exception ex) {
                Log.logError(ex,"Init");
            }
        }
        /// <summary>
        /// Turns on database logging, prepares the SQLite table and the service channel, then
        /// starts the polling and application threads as foreground threads, which keep the process
        /// alive until Stop ends them.
        /// </summary>
        public static void Start() {
            try {
                isRunning = true;
                useDatabase = true;
                SQLiteAdapter.initTable();
                ServiceAdapter.Init();
                thread_req = new Thread(new ThreadStart(thread_request));
                thread_req.IsBackground = false;
                thread_req.Start();
                thread_command = new Thread(new ThreadStart(ReadFromApplicationThread));
                thread_command.IsBackground = false;
                thread_command.Start();
            }
            catch (Exception ex) {
                Log.logError(ex, "Ошибка запуска");
            }
        }
        /// <summary>
        /// isRunning is cleared first, so a loop that catches the abort as a general exception
        /// leaves instead of retrying. Closing the serial port can throw, and that error is
        /// ignored.
        /// </summary>
        public static void Stop() {
            isRunning = false;
            thread_req.Abort();
            thread_command.Abort();
            ServiceAdapter.Close();
            try {
                myserial.Close();
            }
            catch (Exception) { }
            
        }

        /// <summary>
        /// Opens the port as 8 data bits, no parity, one stop bit. NewLine "\r" makes WriteLine end
        /// each command with the same carriage return the receive handlers wait for. Any failure
        /// returns false, including a missing or busy port or the empty name used when no ports
        /// exist.
        /// </summary>
        private static bool opencomport(String portname, int baudrate) {
            try {
                if (Log.LogLevel > 0) {
                    Log.logError("Try to open Port" + portname);
                }
                myserial.BaudRate = baudrate;
                myserial.StopBits = StopBits.One;
                myserial.Parity = Parity.None;
                myserial.DataBits = 8;
                myserial.ReadTimeout = 500;
                myserial.WriteTimeout = 100;
                myserial.ReadBufferSize = 2000;
                myserial.NewLine = "\r";
                myserial.PortName = portname;
                myserial.Open();
                if (Log.LogLevel > 0) {
                    Log.logError("Success");
                }
                return true;
            }
            catch {
                return false;
            }
        }

        /// <summary>
        /// A normal return or a ThreadAbortException ends the thread. Any other exception is
        /// logged, and while isRunning holds, the body restarts from the connecting state after 100
        /// ms.
        /// </summary>
        private static void thread_request() {
            while (true) {
                try {
                    thread_request_body();
                    break;
                }
                catch (ThreadAbortException) {
                    break;
                }
                catch (Exception ex) {
                    Log.logError("Ошибка в основном потоке" + ex.ToString());
                    if (!isRunning) {
                        break;
                    }
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// State machine keyed by a string: connecting sends the handshake, wait_connecting accepts
        /// or rejects the reply, connected announces the link, work sends commands[j], wait_answer
        /// parses the reply or counts timeouts, and disconnected announces the loss and starts
        /// probing again. The outer loop is left only through an exception.
        /// </summary>
        private static void thread_request_body() {
            String[] ports;
            int i;
            number_port = 0;
            MODE = '-';
            String state = "connecting";
            int iter_read=0;
            int j = 0;
            bool LastQRIOK = true;
            ports = SerialPort.GetPortNames();
            while (true) {
                switch (state) {
                    case "connecting":
                        // Lets the HID port raise its arrival or removal events, so usb_present is
                        // current before send_command picks a transport.
                        usbHidPort1.CheckDevicePresent();
                        try
                        {
                            ports = SerialPort.GetPortNames();
                        }
                        catch (Exception ex) { };
                        // The port list can shrink between enumerations, and wrapping keeps the
                        // index valid; with three ports at index 2 that drop to two, probing
                        // restarts at index 0.
                        if (number_port >= ports.Length) {
                            number_port = 0;
                        }
                        if (ports.Length == 0) {
                            // With no serial ports the name is empty, so the handshake either goes
                            // over USB or fails to open a port, and no reply arrives.
                            portName = "";
                        }
                        else {
                            portName = ports[number_port];
                        }
                        send_command(commands[0], portName);
                        j = 0;
                        MODE = '-';
                        state = "wait_connecting";
                        // After this clear, every QWS position that reads '1' differs from the
                        // stored 0 and is reported again on the new connection.
                        Array.Clear(current_flags, 0, current_flags.Length);
                        break;
                    case "wait_connecting":
                        if (usb_present) {
                            Thread.Sleep(500);
                        }
                        else {
                            Thread.Sleep(750);
                        }
                        try
                        {
                            ports = SerialPort.GetPortNames();
                        }
                        catch (Exception ex) { };
                            // The state is set to connected first and switched back only if the
                            // handshake fails. A pass needs a complete non-empty reply that starts
                            // with '(' and is not just commands[0] echoed back, so "QMD\r" fails
                            // and "(…\r" succeeds.
                            state = "connected";
                        if (!(message_recived && message_usb.Length > 0 && (message_usb.TrimEnd(new char[] { '\r' }) != commands[0]) && (message_usb[0] == '('))) {
                            state = "connecting";
                            try {
                                myserial.Close();
                            }
                            catch (Exception ex) { }
                            Thread.Sleep(150);
                            // A failed handshake closes the port and moves on to the next one,
                            // wrapping around, so the ports are tried in turn until one answers.
                            number_port++;
                            if (number_port >= ports.Length) {
                                number_port = 0;
                            }
                        }
                        break;
                    case "connected":
                        ServiceAdapter.connectionState = true;
                        ServiceAdapter.usbState = (work_interface == "USB:ON");
                        // Once the link runs over USB, any serial port left open from probing is
                        // closed.
                        if ((work_interface == "USB:ON") && (myserial.IsOpen)) {
                            try {
                                myserial.Close();
                            }
                            catch (Exception ex) { }
                        }
                        ServiceAdapter.addMessage("MSG:Соединение установлено");
                        ServiceAdapter.addMessage(work_interface);
                        if (useDatabase) {
                            SQLiteAdapter.InsertEvent("MSG:Соединение установлено");
                        }
                        state = "work";
                        break;
                    case "work":
                        // Waits up to 200 × 100 ms = 20 s for an application command to return
                        // _cmdState to None; after that polling goes on even if the command has
                        // not finished.
                        i=200;
                        while ((_cmdState!=CmdState.None) && (i>0)){
                            Thread.Sleep(100);
                            i--;
                        }
                        if (i==0){
                            Log.logError("Превышено ожидание выполнения команды, продолжаем");
                        }

                        // Skips a command without sending it: the three-phase queries unless
                        // UpsInputPhase is 3, and the relay queries when Ups_No_relay is set. A
                        // skip still wraps j and pauses at the end of the cycle, like a normal
                        // reply.
                        if (((UpsInputPhase != 3) && ((commands[j] == "Q3PV")||(commands[j] == "Q3OV")||(commands[j] == "Q3OC")||(commands[j] == "Q3LD")||(commands[j] == "Q3YV")||(commands[j] == "Q3YF")))
                            || ((Ups_No_relay) && ((commands[j]=="QSKT1") || (commands[j]=="QSK1")))
                            ){
                            j++;
                            if (j >= commands.Length) {
                                j = 0;
                                if (usb_present) {
                                    Thread.Sleep(300);
                                }
                                else {
                                    Thread.Sleep(500);
                                }
                            }
                            break;
                        }

                        // Clearing the flag before sending ensures only a reply to this request is
                        // accepted in wait_answer.
                        message_recived = false;
                        if (Log.LogLevel > 0) {
                            Log.logError("Отправлен запрос:" + commands[j]);
                        }
                        send_command(commands[j], portName);
                        state = "wait_answer";
                        break;
                    case "wait_answer":
                        if (usb_present) {
                            Thread.Sleep(200);
                        }
                        else {
                            Thread.Sleep(500);
                        }
                        // Takes a complete non-empty reply that is not just the sent command
                        // echoed back; anything else counts as a timeout for this pass.
                        if ((message_recived)&& (message_usb.Length > 0)&& (message_usb.TrimEnd(new char[] { '\r' }) != commands[j])) {
                            message_recived = false;
                            iter_read = 0;
                            if (Log.LogLevel > 0) {
                                Log.logError("Получено сообщение:" + message_usb);
                            }
                            // The first reply that does not start with '(' makes the work state
                            // resend the same command without advancing j. LastQRIOK lets a second
                            // such reply in a row be parsed anyway, so a device that keeps
                            // answering this way cannot stall the cycle.
                            if ((message_usb[0] != '(') && LastQRIOK)
                            {
                                Log.logError("Неверный ответ, перезапрашиваем:" + message_usb);
                                LastQRIOK = false;
                                state = "work";
                                break;
                            }
                            // The result of read_message is not checked, so a reply that fails to
                            // parse still advances j.
                            read_message(commands[j], pipe_named[j], message_usb);
                            LastQRIOK = true;
                            j++;
                            if (j >= commands.Length) {
                                j = 0;
                                if (usb_present) {
                                    Thread.Sleep(300);
                                }
                                else {
                                    Thread.Sleep(500);
                                }
                            }
                            // Granting ReqAck only after a complete reply means an application
                            // command starts between exchanges, never in the middle of one;
                            // ReadFromApplicationThread waits for this change.
                            if (_cmdState == CmdState.Req) _cmdState = CmdState.ReqAck;
                            state = "work";
                            message_usb = "";
                        }
                        else {

                            if (Log.LogLevel > 0) {
                                Log.logError("Таймаут приёма сообщения");
                            }
                            // iter_read counts timeouts in a row. On passes 1 to 4 the loop keeps
                            // waiting for a late reply; from the 5th on, each timeout resends
                            // through work; when it already stands at 20, the next timeout resets
                            // it and declares the link lost.
                            if (iter_read < 20) {
                                iter_read++;
                                if (iter_read>4){
                                    state = "work";
                                }
                            }
                            else {
                                iter_read = 0;
                                state = "disconnected";
                            }
                        }
                        break;
                    // Announces the loss, marks the connection down, closes the serial port and
                    // restarts probing from the first port.
                    case "disconnected":
                        ServiceAdapter.addMessage("ALARM:Соединение прервано");
                        if (useDatabase) {
                            SQLiteAdapter.InsertEvent("ALARM:Соединение прервано");
                        }
                        ServiceAdapter.connectionState = false;
                        state = "connecting";
                        try {
                            if (myserial.IsOpen){
                                myserial.Close();
                            }
                        }
                        catch (Exception ex) { };
       
                        number_port=0;
                        portName="";
                        break;
                }

            }
        }

        ///<summary>
        ///Отправка команды в ИБП
        ///</summary>
        ///<param name="command">Команда</param>
        ///<param name="port">Имя порта</param>
        private static void send_command(String command, String port) {
            // USB commands go out as 9-byte HID reports with byte 0 left zero and the text from
            // byte 1, ended by 0x0d; "QMOD" fills bytes 1-4 and puts 0x0d in byte 5. At most 7
            // characters fit in one report, and commands of 8 to 15 characters are split over two
            // reports sent back to back.
            try {
                message_usb = "";
                if (usb_present) {
                    work_interface = "USB:ON";
                    byte[] buf = new byte[9];
                    if (command.Length <= 7) {
                        for (int j = 0; j < command.Length; j++) {
                            buf[j + 1] = Convert.ToByte(command[j]);
                        }
                        buf[command.Length + 1] = 0x0d;
                        try {
                            usbHidPort1.SpecifiedDevice.SendData(buf);
                        }
                        catch {
                            // A failed HID send counts as device loss, so the next attempt falls
                            // back to the serial port.
                            usb_present = false;
                        };
                    }
                    else if (command.Length <= 15) {
                        byte[] buf2 = new byte[9];
                        for (int j = 0; j < 8; j++) {
                            buf[j + 1] = Convert.ToByte(command[j]);
                        }
                        for (int j = 8; j < command.Length; j++) {
                            buf2[j - 7] = Convert.ToByte(command[j]);
                        }
                        buf2[command.Length - 7] = 0x0d;
                        try {
                            usbHidPort1.SpecifiedDevice.SendData(buf);
                            usbHidPort1.SpecifiedDevice.SendData(buf2);
                        }
                        catch {
                            usb_present = false;
                        };
                    }
                    else {
                        Log.logError("Слишком длинная команда:" + command);
                    }
                }
                else {
                    // The port is opened at a fixed 2400 baud only when it is not already open.
                    // RS:ON is recorded even when opening fails, and the outer catch hides send
                    // errors, so callers notice only a missing reply.
                    if (myserial.IsOpen) {
                        myserial.WriteLine(command);
                    }
                    else {
                        if (opencomport(port, 2400)) {
                            myserial.WriteLine(command);
                        }
                        work_interface = "RS:ON";
                    }
                }
            }
            catch {
            };
        }

        private static void usbHidPort1_OnSpecifiedDeviceRemoved(object sender, EventArgs e) {
            usb_present = false;
        }

        /// <summary>
        /// Arrival resets the phase data and the last fault, so they are rebuilt from the next QMD
        /// and QFS replies.
        /// </summary>
        private static void usbHidPort1_OnSpecifiedDeviceArrived(object sender, EventArgs e) {
            usb_present = true;
            alarm_code = null;
            UpsInputPhase = 0;
            UpsOutputPhase = 0;
        }

        /// <summary>
        /// Byte 0 of each report is skipped and zero padding is dropped. Characters are appended up
        /// to and including 0x0d, which sets message_recived; the rest of that report is ignored. A
        /// report holding 0,'(','B',0x0d adds "(B\r".
        /// </summary>
        private static void usbHidPort1_OnDataRecieved(object sender, DataRecievedEventArgs args) {
            for (int i = 1; i < args.data.Length; i++) {
                if (args.data[i]!=0){
                    message_usb += ((char)args.data[i]).ToString();
                }
                if (args.data[i] == 0x0d) {
                    message_recived = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Runs on the serial port's event thread and only while no USB device is present; it
        /// appends whatever is buffered and marks the message complete once any '\r' appears.
        /// </summary>
        private static void DataReceivedHandler(object sender,SerialDataReceivedEventArgs e) {
            if (usb_present == false) {
                SerialPort sp= (SerialPort)sender;
                message_usb += sp.ReadExisting();
                if (message_usb.IndexOf('\r') != -1) {
                    message_recived = true;
                }
            }
        }
       

       /// <summary>
       /// Ignores null and "(NAK\r", then drops the first character and every '\r' before the
       /// per-command parsing. QMOD, QFS and QWS post their own events and return early; the other
       /// commands fall through and queue pipe_command plus the reply. Returns false for ignored
       /// replies and for any parse exception, which is logged.
       /// </summary>
       private static bool read_message(String command, String pipe_command, String message) {
           String[] m;
           char[] b = new char[256];
           string eventMessage;
           try {
               if ((message != null) && (message != "(NAK\r")) {
                   message = message.Remove(0, 1);
                   message = message.Replace("\r", "");

                   switch (command) {
                       case "QMD":
                           // The reply is split on spaces after removing '#'. Field 1 is compared
                           // with fixed ratings, character 0 of field 3 gives the input phases and
                           // character 2 gives the output phases.
                           message = message.Replace("#", "");
                           m = message.Split(new char[] { ' ' });
                           if (m[3][0] == '1') {
                               // The first QMD reply loads the warning and fault texts matching
                               // the phase count; later replies keep the texts already loaded.
                               if (!messagesReloaded) {
                                   Messages.replaceWarningsFromFile(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "warning1.txt"));
                                   Messages.replaceFaultsFromFile(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "fault1.txt"));
                                   messagesReloaded = true;
                               }
                               UpsInputPhase = 1;
                               // A single-phase unit reporting 6000 or 10000 in field 1 is treated
                               // as having no relay.
                               if ((m[1] == "6000") || (m[1] == "10000")) {
                                   Ups_No_relay = true;
                               }
                               else {
                                   Ups_No_relay = false;
                               }
                           }
                           else {
                               if (m[3][0] == '3') {
                                   if (!messagesReloaded) {
                                       Messages.replaceWarningsFromFile(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "warning3.txt"));
                                       Messages.replaceFaultsFromFile(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "fault3.txt"));
                                       messagesReloaded = true;
                                   }
                                   UpsInputPhase = 3;
                                   // For three-phase input, field 3 with '3' and '1' at positions
                                   // 0 and 2 gives three phases in and one out, and counts as
                                   // having no relay only when field 1 is 30000.
                                   if (m[3][2] == '3') {
                                       UpsOutputPhase = 3;
                                       Ups_No_relay = true;
                                   }
                                   else if (m[3][2] == '1') {
                                       UpsOutputPhase = 1;
                                       if (m[1] == "30000") {
                                           Ups_No_relay = true;
                                       }
                                       else {
                                           Ups_No_relay = false;
                                       }
                                   }
                                   else {
                                       UpsOutputPhase = 0;
                                       Ups_No_relay = false;
                                   }
                               }
                               else {
                                   UpsInputPhase = 0;
                               }
                           }
                           break;
                       case "QMOD":
                           message = message.Replace("\r", "");
                           // An unchanged mode posts nothing. Because this case returns early, the
                           // MODE: prefix is not used, and RAWMODE carries the raw letter instead.
                           if (message[0] == MODE) {
                               return true;
                           }
                           if (message.Length <= 1) {
                               // Accepts only a single ASCII letter, since the test leaves out the
                               // characters between 'Z' and 'a'. The mode text is posted unless
                               // onModeChanged returns true or the text is empty.
                               if ((message[0] >= 'A') && (message[0] <= 'z') && ((message[0] <= 'Z') || ((message[0] >= 'a')))) {
                                   ServiceAdapter.addMessage("RAWMODE:"+message);
                                   MODE = message[0];
                                   message = Messages.getMode(MODE);

                                   if ((CommandProccessor.onModeChanged(MODE,message)==false) && (message != null) && (message != "")){
                                       ServiceAdapter.addMessage(message);
                                       if (useDatabase) {
                                           SQLiteAdapter.InsertEvent(message);
                                       }
                                   }
                                   // Clearing the last fault lets the same fault code be posted
                                   // again the next time the unit enters mode 'F'.
                                   alarm_code = null;
                               }
                           }

                           return true;
                       case "QSK1":
                           // Only a change of state posts an event. The cmdRelayOff and cmdRelayOn
                           // flags mark a change requested from the computer and are consumed
                           // here. An unknown digit is logged and leaves relay1State unchanged, so
                           // it is logged again on every poll.
                           if (message[0] != relay1State) {
                               eventMessage = "";
                               if (message[0] == '0') {
                                   if (CommandProccessor.cmdRelayOff){
                                       eventMessage = "WARNING:Управляемый выход выключен по команде ПЭВМ";
                                   }else{
                                       eventMessage = "WARNING:Управляемый выход выключен";
                                   }
                                   CommandProccessor.cmdRelayOff=false;
                                   relay1State ='0';
                               }
                               else {
                                   if (message[0] == '1')
                                   {
                                       if (CommandProccessor.cmdRelayOn){
                                           eventMessage = "MSG:Управляемый выход включен по команде ПЭВМ";
                                       }else
                                       {
                                           eventMessage = "MSG:Управляемый выход включен";
                                       }
                                       CommandProccessor.cmdRelayOn=false;
                                       relay1State = '1';
                                   }
                                   else {
                                       Log.logError("Неизвестное состояние управляемой розетки: " + message[0]);
                                   }
                               }
                               if (eventMessage.Length > 0) {
                                   ServiceAdapter.addMessage(eventMessage);
                                   if (useDatabase) {
                                       SQLiteAdapter.InsertEvent(eventMessage);
                                   }
                               }
                           }
                           break;
                       case "QFS":
                           m = message.Split(new char[] { ' ' });
                           // Posts a fault only in mode 'F' and only for a new code in field 0. A
                           // code that Convert.ToInt32 cannot parse throws into the catch, so
                           // nothing is posted, while alarm_code already holds it.
                           if ((MODE == 'F') && (alarm_code != m[0])) {
                               alarm_code=m[0];
                               int al_code_int=Convert.ToInt32(alarm_code);

                               message=Messages.getFault(alarm_code);
                               if (message != "")
                               {
                                   ServiceAdapter.addMessage(message);
                                   if (useDatabase)
                                   {
                                       SQLiteAdapter.InsertEvent(message);
                                   }
                               }
                           }
                           return true;
                       case "QWS":
                           // Compares each of the first 64 characters with current_flags. A
                           // position that changes to '1' posts warning i, and one that changes to
                           // '0' posts warning i + 70; position 5 going from 0 to 1 posts warning
                           // 5, and going back posts warning 75. A reply shorter than 64
                           // characters throws, and the positions already updated stay updated.
                           b = message.ToCharArray();
                           eventMessage = "";
                           int i;
                           for (i = 0; i < 64; i++) {
                               if (current_flags[i] != (byte)(b[i] - '0')) {
                                   eventMessage = "";
                                   if (b[i] == '1') {
                                       // Position 14 turning on is reported only if no switch-off
                                       // was requested through cmdSwitchOff, and the flag is
                                       // cleared either way.
                                       if (i == 14) {// программое выкл
                                           if (CommandProccessor.cmdSwitchOff == false) {
                                               eventMessage = "WARNING:Дистанционное выключение по команде AS/400";
                                           }
                                           CommandProccessor.cmdSwitchOff = false;
                                       }
                                       else {
                                           // For positions 0 and 55, onQWSChange sees the change
                                           // first, and a true result suppresses the standard
                                           // text.
                                           if ((i == 0) || (i == 55)) {
                                               if (CommandProccessor.onQWSChange(i, true, Messages.getWarning(i)) == false) {
                                                   eventMessage = Messages.getWarning(i);
                                               }
                                           }
                                           else {
                                               eventMessage = Messages.getWarning(i);
                                           }
                                       }
                                   }
                                   else {
                                       if (b[i] == '0') {
                                           if ((i == 0) || (i == 55)) {
                                               if (CommandProccessor.onQWSChange(i, false, Messages.getWarning(i + 70)) == false) {
                                                   eventMessage = Messages.getWarning(i + 70);
                                               }
                                           }
                                           else {
                                               eventMessage = Messages.getWarning(i + 70);
                                           }
                                       }
                                   }
                                   if (eventMessage.Length>0){
                                       ServiceAdapter.addMessage(eventMessage);
                                       if (useDatabase) {
                                           SQLiteAdapter.InsertEvent(eventMessage);
                                       }
                                   }
                                   // The new digit is stored even when no text is posted, so each
                                   // change is handled once.
                                   current_flags[i] = (byte)(b[i] - '0');
                               }
                           }
                           // onQWS runs after every full scan, whether or not anything changed.
                           CommandProccessor.onQWS();
                           return true;
                       case "QGS":
                           onQGS(message);
                           break;
                   }

                   if (message != null) {
                       ServiceAdapter.addMessage(pipe_command + message);
                       return true;
                   }
               }
           }
           catch (Exception ex) {
               Log.logError(ex, "Ошибка разбора ответа на " + command);
           }
           return false;
       }

       private static string lastQGSFlags="";

       /// <summary>
       /// Uses field 11 of the QGS reply: a new value goes to onQGSChange and an unchanged value to
       /// onQGSNoChange on every poll. lastQGSFlags starts empty, so the first reply with that
       /// field counts as a change, and replies with 11 or fewer fields are ignored.
       /// </summary>
       private static void onQGS(string message) {
           string[] flags = message.Split(new char[] { ' ' });
           if (flags.Length > 11) {
               if (flags[11] != lastQGSFlags){
                   lastQGSFlags=flags[11];
                   CommandProccessor.onQGSChange(lastQGSFlags);
               }
               else {
                   CommandProccessor.onQGSNoChange(flags[11]);
               }
           }
       }

       /// <summary>
       /// Sends each '='-separated command in turn and skips the empty pieces left by doubled or
       /// trailing separators. Each command waits up to 40 sleeps, which is 8 s over USB or 20 s
       /// over serial. Answers build up in lastCmdAnswer as "cmd:answer="; the method always
       /// returns true.
       /// </summary>
       private static bool doCommand(string cmds) {
           string[] splitCommands=cmds.Split(new char[]{'='});
           ServiceAdapter.lastCmdAnswer = "";
           foreach (string command in splitCommands) {
               if ((command != null) && (command != "")) {
                   if (Log.LogLevel > 0) {
                       Log.logError("Отправлена команда:" + command);
                   }
                   send_command(command, portName);
                   int waiting = 40;
                   while ((!message_recived) && (waiting > 0)) {
                       if (usb_present) {
                           Thread.Sleep(200);
                       }
                       else {
                           Thread.Sleep(500);
                       }
                       waiting--;
                   }
                   // After a timeout the partial reply is dropped, and that command adds nothing
                   // to lastCmdAnswer.
                   if (waiting == 0) {
                       Log.logError("Не получен ответ на " + command);
                       message_usb = "";
                   }
                   if (message_recived) {
                       if (Log.LogLevel > 0) {
                           Log.logError("Получен ответ на команду:" + message_usb);
                       }
                       message_usb = message_usb.TrimEnd(new char[] { '\r' });
                       CommandProccessor.ParseCommand(command, message_usb);
                       // For the input "A=B" with answers "(x" and "(y", the result is
                       // "A:(x=B:(y=".
                       ServiceAdapter.lastCmdAnswer += String.Format("{0}:{1}=",command,message_usb);
                       message_recived = false;
                   }
               }
           }
           return true;
       }

       public static void addMessageToSend(string msg) {
           ServiceAdapter.addMessage(msg);
       }

       /// <summary>
       /// Appends to the answer doCommand is building, which ReadFromApplicationThread sends back
       /// once the command ends.
       /// </summary>
       public static void addCommandAnswer(string answer) {
           ServiceAdapter.lastCmdAnswer += answer;
       }

       public static string getHelloMessage() {
           // Four characters: connection, USB and database flags as '1' or '0', then the mode
           // letter; a serial connection with the database on and no mode yet gives "101-".
           return String.Format("{0}{1}{2}{3}", (ServiceAdapter.connectionState ? '1' : '0'), (ServiceAdapter.usbState ? '1' : '0'), (useDatabase ? '1' : '0'), MODE);
       }

       /// <summary>
       /// Checks ServiceAdapter.Read every 100 ms. Init answers with the hello message and resets
       /// the queued messages, Req flushes queued messages, and Cmd runs a command under the
       /// _cmdState handshake. The loop ends on ThreadInterruptedException, or on another exception
       /// once isRunning is false.
       /// </summary>
       private static void ReadFromApplicationThread() {
           ServiceAdapter.Commands cmd = ServiceAdapter.Commands.None;
           string cmdText = "";
           if (Log.LogLevel > 0) {
               Log.logError("Запущен поток обмена с приложением");
           }
           while (true) {
               try {
                   while (true) {
                       if (ServiceAdapter.Read(out cmd, out cmdText)) {
                           switch (cmd) {
                               case ServiceAdapter.Commands.Init:
                                   cmdText = getHelloMessage();
                                   ServiceAdapter.Send(ServiceAdapter.Commands.InitAns, cmdText);
                                   ServiceAdapter.ResetMessages();
                                   break;
                               case ServiceAdapter.Commands.Req:
                                   ServiceAdapter.sendMessages();
                                   break;
                               case ServiceAdapter.Commands.Cmd:
                                   ServiceAdapter.Reset();
                                   if (Log.LogLevel > 0) {
                                       Log.logError("Получена команда: " + cmdText);
                                   }
                                   // Requests the link and waits up to 200 × 100 ms = 20 s for
                                   // polling to grant ReqAck; on timeout the command is dropped
                                   // and no CmdAns is sent.
                                   _cmdState = CmdState.Req;
                                   int i=200;
                                   while ((_cmdState != CmdState.ReqAck) && (i > 0)) {
                                       Thread.Sleep(100);
                                       i--;
                                   }
                                   if (i == 0) {
                                       Log.logError("Не удалось дождаться разрешения выполнения команды, отменяем");
                                       _cmdState = CmdState.None;
                                       break;
                                   }
                                   // Running keeps the polling loop in its wait at the top of the
                                   // work state while doCommand uses the link, but only for that
                                   // loop's 20 s limit.
                                   _cmdState=CmdState.Running;
                                   try {
                                       if (doCommand(cmdText)) {
                                           ServiceAdapter.Send(ServiceAdapter.Commands.CmdAns,  ServiceAdapter.lastCmdAnswer);
                                           if (Log.LogLevel > 0) {
                                               Log.logError("Команда выполнена, отправлен ответ: "+ ServiceAdapter.lastCmdAnswer);
                                           }
                                       }
                                       else {
                                           ServiceAdapter.Send(ServiceAdapter.Commands.CmdAns, null);
                                           Log.logError("Команда не выполнена");
                                       }
                                   }
                                   catch(Exception ex){
                                       Log.logError(ex, "doCommand");
                                   }
                                   // The state returns to None even after an exception in
                                   // doCommand, which releases the polling loop.
                                   _cmdState=CmdState.None;
                                   break;
                           }
                       }
                       Thread.Sleep(100);
                   }
               }
               catch (ThreadInterruptedException) {
                   break;
               }
               catch (Exception ex) {
                   Log.logError(ex, "Ошибка в потоке чтения команд");
                   if (!isRunning) {
                       break;
                   }
                   Thread.Sleep(100);
               }
           }
       }

        private static void usbHidPort1_OnDataSend(object sender, EventArgs e) {
        }

        private static void usbHidPort1_OnDeviceArrived(object sender, EventArgs e) {
        }

        private static void usbHidPort1_OnDeviceRemoved(object sender, EventArgs e) {
        }




    }
}
