/*
 * Drives the agent's shutdown logic through ShutdownManager.onStateChange and checks three things:
 * the callbacks it raises, the UPS command it queues for the service adapter, and the rows it adds
 * to the messages table. The constructor sets short static settings: a 2-second countdown,
 * warnings at 2 and repeated every 1, and shutdown_type 0. It also records the highest message id,
 * so Events sees only rows written by the current test. Dispose detaches every callback, stops the
 * manager and puts back the RemoteShutdowner.main found at construction. Waits poll private static
 * state through reflection, and Until caps each wait.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using garmeLin;
using Xunit;

// Завершение работы ОС, удаленное завершение и остановка агента командой -stop.
// shutdown_type всегда 0: выключение доходит только до ExitWindows, который здесь падает и перехватывается.
public class ShutdownTests : IDisposable
{
    /// <summary>
    /// Binding flags for the private static members of ShutdownManager, sqliteHelper and Program
    /// that the tests reach by reflection.
    /// </summary>
    const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Static;
    /// <summary>
    /// Highest message id before the test, or 0 when the table is empty thanks to ifnull; Events
    /// compares against it.
    /// </summary>
    readonly long startId;
    /// <summary>
    /// Captured by the field initializer when each test's instance is built, so Dispose can tell a
    /// test's own RemoteShutdowner from the one that existed before.
    /// </summary>
    readonly RemoteShutdowner savedMain = RemoteShutdowner.main;
    readonly List<int> warnings = new List<int>();
    /// <summary>
    /// Set by the callbacks installed in the constructor; volatile so the polling and assertions on
    /// the test thread read the current value.
    /// </summary>
    volatile bool cancelled, stopped, battery;

    public ShutdownTests()
    {
        Agent.Open();
        Ups_Service.ServiceAdapter.Reset();
        // Svc.Db returns one string per row, so the single max value is at index 0.
        startId = long.Parse(Svc.Db("SELECT ifnull(max(id), 0) FROM messages")[0]);
        // All three shutdown triggers are enabled; individual tests turn some of them off again.
        ShutdownManager.shutdown_aftertime = ShutdownManager.shutdown_lowlevel = ShutdownManager.shutdown_ups = true;
        ShutdownManager.shutdown_time = 2;
        ShutdownManager.shutdown_ups_time = 30;
        ShutdownManager.shutdown_filename = "";
        ShutdownManager.shutdown_warning = 2;
        ShutdownManager.shutdown_warning_repeat = 1;
        // Type 0 sends the countdown to ExitWindows, whose failure is caught, so the OS is never
        // really shut down.
        ShutdownManager.shutdown_type = 0;
        ShutdownManager.onWarning = t => { lock (warnings) warnings.Add(t); };
        ShutdownManager.onShutdownCancel = () => cancelled = true;
        ShutdownManager.onShutdownStop = () => stopped = true;
        ShutdownManager.onWarningBattery = () => battery = true;
        ShutdownManager.onUpdateMessages = null;
        // ShutDownTried recognises a completed shutdown attempt by this flag having been cleared
        // to false.
        Global.askOnClose = true;
    }

    public void Dispose()
    {
        ShutdownManager.onWarning = null;
        ShutdownManager.onShutdownCancel = ShutdownManager.onShutdownStop = null;
        ShutdownManager.onWarningBattery = null;
        ShutdownManager.onUpdateMessages = null;
        // Ends any countdown a test left running, so the next test starts from an idle manager.
        ShutdownManager.Stop();
        // Only a RemoteShutdowner created during the test is stopped; the saved one is merely
        // reassigned.
        if (RemoteShutdowner.main != null && RemoteShutdowner.main != savedMain) RemoteShutdowner.main.Stop();
        RemoteShutdowner.main = savedMain;
        Global.askOnClose = true;
    }

    static void Until(Func<bool> done)// ограниченное ожидание
    {
        // At most 100 polls of 100 ms, about 10 seconds. The assertion evaluates done once more,
        // so a condition met during the last sleep still passes.
        for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(100);
        Assert.True(done());
    }

    /// <summary>
    /// No countdown is running when the private static shutdownThread field is null.
    /// </summary>
    static bool Idle() { return typeof(ShutdownManager).GetField("shutdownThread", Private).GetValue(null) == null; }

    static bool ShutDownTried() { return !Global.askOnClose && Idle(); }// ветвь shutdown_type 0 пройдена, ошибка ExitWindows перехвачена

    List<string> Events() { return Svc.Db("SELECT msg FROM messages WHERE id > @id ORDER BY id", startId); }

    static string Sent()// команда, полученная службой
    {
        Ups_Service.ServiceAdapter.Commands type;
        string msg;
        // Each call consumes one message from the adapter; a false read or a message of any type
        // other than Cmd gives null.
        return Ups_Service.ServiceAdapter.Read(out type, out msg) && type == Ups_Service.ServiceAdapter.Commands.Cmd ? msg : null;
    }

    [Fact]
    public void PowerLossCountsDownTellsTheUpsAndShutsTheOsDown()
    {
        // State 1 starts the countdown; with shutdown_time 2 it finishes within the Until limit.
        ShutdownManager.onStateChange(1);
        Until(ShutDownTried);
        Assert.True(stopped);
        // With shutdown_warning 2 and shutdown_warning_repeat 1, the warning callback receives 2
        // and then 1 before the shutdown.
        Assert.Equal(new[] { 2, 1 }, warnings);
        Assert.Equal("S03=", Sent());// десятки секунд
        Assert.Equal(new[] { "WARNING:Запущен отсчёт времени до закрытия ОС", "WARNING:Отправлена команда выключения ИБП через заданное время",
            "MSG:Работа ОС завершена" }, Events());
    }

    [Fact]
    public void PowerBackCancelsTheCountdown()
    {
        ShutdownManager.onStateChange(1);
        // 300 ms falls well inside the 2-second countdown, so the cancel arrives while it is still
        // running.
        Thread.Sleep(300);// отсчет идет
        ShutdownManager.onStateChange(0);
        // The countdown thread must notice state 0 and clear shutdownThread before cancelled can
        // be checked.
        Until(Idle);// поток выключения проснулся и вышел
        Assert.True(cancelled);
        Assert.False(stopped);
        Assert.True(Global.askOnClose);
        // A cancelled countdown must leave no UPS command queued.
        Assert.Null(Sent());
        Assert.Equal(new[] { "WARNING:Запущен отсчёт времени до закрытия ОС", "MSG:Отмена процедуры завершения работы ОС" }, Events());
    }

    [Fact]
    public void LowBatteryCutsTheCountdownShort()
    {
        // A 600-second countdown cannot finish during the test, so only the low-battery state can
        // end it.
        ShutdownManager.shutdown_time = 600;
        ShutdownManager.shutdown_ups_time = 5;
        ShutdownManager.onStateChange(1);
        Thread.Sleep(200);
        ShutdownManager.onStateChange(ShutdownManager.States.BattQue2min);
        // Checked without waiting, so the battery callback must already have run before
        // onStateChange returned.
        Assert.True(battery);
        Until(ShutDownTried);
        // The countdown is cut short long before the 2-second warning point of a 600-second
        // countdown, so no warning is raised.
        Assert.Empty(warnings);
        Assert.Equal("S.5=", Sent());
        Assert.Equal(new[] { "WARNING:Запущен отсчёт времени до закрытия ОС", "WARNING:Досрочное закрытие ОС из-за разряда батареи",
            "WARNING:Отправлена команда выключения ИБП через заданное время", "MSG:Работа ОС завершена" }, Events());
    }

    [Fact]
    public void ConfigSavedLoadedAndDefaulted()
    {
        string[] keys = { "shutdown_aftertime", "shutdown_time", "shutdown_lowlevel", "shutdown_ups", "shutdown_ups_time", "shutdown_filename",
            "shutdown_file_timeout", "shutdown_warning", "shutdown_warning_repeat", "shutdown_type" };
        // Current stored values, written back in the finally block.
        string[] saved = keys.Select(sqliteHelper.getConfig).ToArray();
        Func<object[]> now = () => new object[] { ShutdownManager.shutdown_aftertime, ShutdownManager.shutdown_time, ShutdownManager.shutdown_lowlevel,
            ShutdownManager.shutdown_ups, ShutdownManager.shutdown_ups_time, ShutdownManager.shutdown_filename, ShutdownManager.shutdown_file_timeout,
            ShutdownManager.shutdown_warning, ShutdownManager.shutdown_warning_repeat, ShutdownManager.shutdown_type };
        // Clearing sqliteHelper's private settings cache and isConfigLoaded flag makes the next
        // config access read the database again.
        Action restart = () =>// как при новом запуске
        {
            ((System.Collections.IDictionary)typeof(sqliteHelper).GetField("settings", Private).GetValue(null)).Clear();
            typeof(sqliteHelper).GetField("isConfigLoaded", Private).SetValue(null, false);
        };
        try
        {
            // With every shutdown row removed, the first SaveConfig has to insert the rows rather
            // than update them.
            Svc.Db("DELETE FROM config WHERE parameter LIKE 'shutdown%'");
            restart();
            ShutdownManager.shutdown_aftertime = false;
            ShutdownManager.shutdown_file_timeout = 7;
            ShutdownManager.SaveConfig();// новые параметры: INSERT
            ShutdownManager.shutdown_file_timeout = 8;
            // Snapshot of the values that Init must return after the reloads below.
            object[] set = now();
            ShutdownManager.SaveConfig();// уже сохраненные: UPDATE
            restart();
            ShutdownManager.SaveConfig();// сохранение до первого чтения конфигурации: тоже UPDATE
            restart();
            ShutdownManager.Init();
            Assert.Equal(set, now());
            // Sorting by position in keys and comparing with keys proves that each parameter is
            // stored exactly once; a duplicate row would add an element.
            Assert.Equal(keys, Svc.Db("SELECT parameter FROM config WHERE parameter LIKE 'shutdown%'").OrderBy(k => Array.IndexOf(keys, k)));

            // Empty strings make Init fall back to its defaults, for example 1800 for
            // shutdown_time and 60 for shutdown_warning, as asserted next.
            foreach (var k in keys) sqliteHelper.updateConfig(k, "");
            ShutdownManager.Init();
            Assert.Equal(new object[] { true, 1800, false, false, 20, "", 1, 60, 30, 0 }, now());
        }
        finally
        {
            for (int i = 0; i < keys.Length; i++) sqliteHelper.updateConfig(keys[i], saved[i]);
            sqliteHelper.saveConfig();
            // Init above loaded the restored value, so type 0 is set again to keep the catchable
            // ExitWindows path.
            ShutdownManager.shutdown_type = 0;
        }
    }

    static string Receive(NetworkStream s, string expected)
    {
        string text = "";
        byte[] buf = new byte[256];
        while (text.Length < expected.Length) text += Encoding.ASCII.GetString(buf, 0, s.Read(buf, 0, buf.Length));
        return text;
    }

    [Fact]
    public void RemoteClientHearsShutdownLowBatteryAndCancel()
    {
        // Binding to port 0 lets the OS choose a free port, which is released at once for the
        // RemoteShutdowner to listen on.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        string[] keys = { "remote_enabled", "remote_ip", "remote_port", "remote_password" };
        string[] saved = keys.Select(sqliteHelper.getConfig).ToArray();
        string[] values = { "1", "127.0.0.1", port.ToString(), "pw" };
        for (int i = 0; i < keys.Length; i++) sqliteHelper.updateConfig(keys[i], values[i]);
        // Only the UPS trigger stays on, so state changes are forwarded to remote clients without
        // a local countdown path being tested.
        ShutdownManager.shutdown_aftertime = ShutdownManager.shutdown_lowlevel = false;// только удаленная часть
        RemoteClient[] listed = null;
        RemoteShutdowner.main = new RemoteShutdowner();// как frmMain
        // Receives the connected-client array whenever the list changes; the Until below polls it
        // because the update can arrive after the reply.
        RemoteShutdowner.main.whenUpdateList = c => listed = c;
        RemoteShutdowner.main.LoadConfig();
        RemoteShutdowner.main.Start();
        try
        {
            using (var client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, port);
                client.ReceiveTimeout = 5000;
                NetworkStream s = client.GetStream();
                // Right after connecting, the server sends these three lines, one of which carries
                // the configured password pw.
                Assert.Equal("V1.00\nPpw\nC\n", Receive(s, "V1.00\nPpw\nC\n"));
                // Each state change is expected to reach the connected client as its own line.
                ShutdownManager.onStateChange(1);
                Assert.Equal("S\n", Receive(s, "S\n"));
                ShutdownManager.onStateChange(ShutdownManager.States.BattQue2min);
                Assert.Equal("B\n", Receive(s, "B\n"));
                ShutdownManager.onStateChange(0);
                Assert.Equal("C\n", Receive(s, "C\n"));
                // The client reports its name; the expected reply and the client list entry named
                // client1 confirm it was registered.
                byte[] hello = Encoding.ASCII.GetBytes("Nclient1\nT\n");
                s.Write(hello, 0, hello.Length);
                Assert.Equal("A\n", Receive(s, "A\n"));
                Until(() => listed != null && listed.Length == 1 && listed[0].name == "client1");
            }
        }
        finally
        {
            RemoteShutdowner.main.Stop();
            // Restores the remote settings whether or not the exchange succeeded.
            for (int i = 0; i < keys.Length; i++) sqliteHelper.updateConfig(keys[i], saved[i]);
        }
    }

    [Fact]
    public void StopFromCommandLineEndsTheRunningAgent()
    {
        frmMain form = null;
        // The form runs on its own STA thread with a message loop, as in the real program; as a
        // background thread it cannot keep the test process alive.
        var ui = new Thread(() => { form = new frmMain(); Application.Run(form); });
        ui.SetApartmentState(ApartmentState.STA);
        ui.IsBackground = true;
        ui.Start();
        Ups_Service.ServiceAdapter.Commands type = Ups_Service.ServiceAdapter.Commands.None;
        string msg;
        // Every poll consumes one adapter message, so commands other than Init are skipped until
        // Init appears.
        Until(() => Ups_Service.ServiceAdapter.Read(out type, out msg) && type == Ups_Service.ServiceAdapter.Commands.Init);// агент встретил службу
        typeof(garmeLin.Program).GetMethod("doStop", Private).Invoke(null, null);// ups_agent.exe -stop
        // Join succeeds only if doStop made the form's message loop end within 10 seconds.
        Assert.True(ui.Join(10000));
        // A stop that asked before closing would have left the flag true.
        Assert.False(Global.askOnClose);
    }
}
