/*
 * Runs the Windows service code inside the test process, both as a whole and piece by piece.
 * RunningService starts a Service1 on the UPS emulator and waits for its first poll; ServiceTests
 * then talks to it through the named shared memory and mutex that the agent uses.
 * ServiceTestsRules feeds raw UPS answers to MainThread.read_message and CommandProccessor and
 * checks the queue meant for the agent. Svc reaches the service's non-public static members by
 * reflection and reads data.db directly, and because that state is static, tests first reset the
 * fields they depend on.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Ups_Service;
using Xunit;

// Закрытые члены службы вызываются через отражение; служба и тесты делят статическое состояние
static class Svc
{
    /// <summary>
    /// Only static members are looked up, so Call, Get and Set work with a null target.
    /// </summary>
    const BindingFlags All = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
    /// <summary>
    /// Type names are short names within the Ups_Service namespace of the assembly that holds
    /// Service1.
    /// </summary>
    static Type T(string type) { return typeof(Service1).Assembly.GetType("Ups_Service." + type); }
    public static object Call(string type, string method, params object[] args) { return T(type).GetMethod(method, All).Invoke(null, args); }
    public static object Get(string type, string field) { return T(type).GetField(field, All).GetValue(null); }
    public static void Set(string type, string field, object value) { T(type).GetField(field, All).SetValue(null, value); }

    /// <summary>
    /// Returns read_message's own result; the tests below treat false as an answer that was
    /// dropped.
    /// </summary>
    public static bool Read(string cmd, string pipe, string answer) { return (bool)Call("MainThread", "read_message", cmd, pipe, answer); }

    public static string[] Queue(bool take = false)// очередь сообщений для агента
    {
        var queue = (LinkedList<string>)Get("ServiceAdapter", "_messages");
        // The copy and the optional clear happen inside one lock on the list itself.
        lock (queue) { var all = queue.ToArray(); if (take) queue.Clear(); return all; }
    }

    public static string[] Taken() { return Queue(true); }

    public static void ResetTest()// CommandProccessor без идущего теста и предупреждений
    {
        Call("CommandProccessor", "onTestStop");
        // Taken then drops whatever onTestStop and earlier tests left in the queue.
        foreach (var f in new[] { "_warnNoBattery", "_warnBatError", "_lastFailBit" }) Set("CommandProccessor", f, false);
        Taken();
    }

    public static List<string> Db(string sql, long id = 0)// первый столбец результата, каталог тестов
    {
        using (var conn = new SQLiteConnection("Data Source=" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.db")))
        using (var cmd = new SQLiteCommand(sql, conn))
        {
            conn.Open();
            // @id is always bound, 0 by default, so callers pass an id only when the SQL filters
            // on it.
            cmd.Parameters.AddWithValue("@id", id);
            var rows = new List<string>();
            // Every value comes back as a string, so counts such as max(id) are parsed by the
            // caller.
            using (var r = cmd.ExecuteReader()) while (r.Read()) rows.Add(r.GetValue(0).ToString());
            return rows;
        }
    }
}

public class RunningService : IDisposable
{
    /// <summary>
    /// Subclassed only to reach Service1's protected OnStart and OnStop.
    /// </summary>
    class Host : Service1
    {
        public void Begin() { OnStart(null); }
        public void End() { OnStop(); }
    }

    readonly Host host = new Host();
    public readonly long StartId;

    public RunningService()
    {
        // Set before OnStart so that UsbHidPort uses Ups_Service.Emulator instead of a HID device.
        Environment.SetEnvironmentVariable("UPS_EMULATOR", "1");
        Svc.ResetTest();
        Svc.Set("MainThread", "lastQGSFlags", "");
        // The highest message id before start (0 on an empty table through ifnull); tests compare
        // against it to see only rows written by the running service.
        StartId = long.Parse(Svc.Db("SELECT ifnull(max(id), 0) FROM messages")[0]);
        host.Begin();
        // Waits at most 200 × 100 ms, that is 20 seconds, and carries on without failing if
        // lastQGSFlags is still empty.
        for (int i = 0; i < 200 && (string)Svc.Get("MainThread", "lastQGSFlags") == ""; i++) Thread.Sleep(100);// первый цикл опроса пройден
    }

    public void Dispose()
    {
        host.End();
        ServiceAdapter.Init();// общая память остается открытой для других тестов, как до запуска
    }
}

[Collection("UPS service running")]
public class ServiceTests
{
    readonly RunningService service;
    public ServiceTests(RunningService service) { this.service = service; }

    // запрос со стороны агента: направление 1, тип, длина (2 байта), текст UTF8; ждет ответ заданного типа
    static string Ask(ServiceAdapter.Commands type, string text, ServiceAdapter.Commands answer, int seconds = 15)
    {
        // OpenExisting throws unless the objects already exist; here the running service holds
        // them.
        using (var file = MemoryMappedFile.OpenExisting("Global\\ups_service_file"))
        using (var mutex = Mutex.OpenExisting("Global\\ups_service_mut"))
        {
            byte[] body = Encoding.UTF8.GetBytes(text);
            // Example: "QBV=QSK1=" is 9 bytes, giving the header 1, type, 0, 9; the length is two
            // big-endian bytes.
            byte[] buf = new byte[] { 1, (byte)type, (byte)(body.Length >> 8), (byte)body.Length }.Concat(body).ToArray();
            // The mutex is held only for the write and for each read, leaving the service free to
            // answer between polls.
            mutex.WaitOne();
            using (var s = file.CreateViewStream()) s.Write(buf, 0, buf.Length);
            mutex.ReleaseMutex();
            for (int i = 0; i < seconds * 10; i++)
            {
                Thread.Sleep(100);
                mutex.WaitOne();
                byte[] head = new byte[4096];
                using (var s = file.CreateViewStream()) s.Read(head, 0, head.Length);
                mutex.ReleaseMutex();
                // A reply is recognised by direction 2 and the expected type, so the request just
                // written (direction 1) never matches; after seconds × 10 polls of 100 ms the
                // method returns null.
                if (head[0] == 2 && head[1] == (byte)answer)
                    return Encoding.UTF8.GetString(head, 4, (head[2] << 8) + head[3]);
            }
            return null;
        }
    }

    static string WaitMessage(string expected)// запросы Req, пока в ответах не встретится expected
    {
        string all = "";
        // Matching expected + "\n" needs a whole line, so "BATTEST:2" is not found inside
        // "BATTEST:20"; a null from a timed-out Ask adds nothing, since string concatenation
        // treats null as empty.
        for (int i = 0; i < 25 && !all.Contains(expected + "\n"); i++)
            all += Ask(ServiceAdapter.Commands.Req, "", ServiceAdapter.Commands.ReqAns, 1);
        return all;
    }

    [Fact]
    public void PollsEmulatedUpsIntoQueueAndDatabase()
    {
        Assert.True(ServiceAdapter.connectionState);
        string[] queue = new string[0];
        // Polls the queue for up to 10 seconds until the emulator's QMD answer shows up.
        for (int i = 0; i < 100 && !queue.Contains("INFO:LG 1000 70 3/1 230 230 02 12.0"); i++, Thread.Sleep(100))
            queue = Svc.Queue();
        Assert.Contains("INFO:LG 1000 70 3/1 230 230 02 12.0", queue);
        // Only rows written after the service started count.
        var rows = Svc.Db("SELECT msg FROM messages WHERE id > @id", service.StartId);
        Assert.Contains("MSG:Соединение установлено", rows);
        Assert.Contains("MODE:Дежурный режим", rows);
    }

    [Fact]
    public void AnswersInitReqAndCmdOverSharedMemory()
    {
        Assert.Equal("111L", Ask(ServiceAdapter.Commands.Init, "", ServiceAdapter.Commands.InitAns));
        Assert.Contains("RELAY1:1\n", WaitMessage("RELAY1:1"));
        // Several commands are joined with '=', and the answer repeats each one as
        // "command:answer=".
        Assert.Equal("QBV:(012.0 06 01 050 060=QSK1:(1=", Ask(ServiceAdapter.Commands.Cmd, "QBV=QSK1=", ServiceAdapter.Commands.CmdAns));
        // Each text is "MSG:", then 250 'ж' at two bytes each in UTF-8, then a digit: about 505
        // bytes. Ten of them cannot fit in one 4096-byte reply, so they must arrive over several
        // Req answers; the assert checks that none is lost or reordered.
        string[] many = Enumerable.Range(0, 10).Select(i => "MSG:" + new string('ж', 250) + i).ToArray();// вместе больше буфера в 4 КБ
        foreach (string m in many) ServiceAdapter.addMessage(m);
        Assert.Equal(many, WaitMessage(many[9]).Split('\n').Where(many.Contains));
    }

    [Fact]
    public void BatteryTestAndCancelGiveTheirCodes()
    {
        // Starts with no test running and an empty queue, so the BATTEST codes below come from
        // these commands.
        Svc.ResetTest();
        Assert.Equal("T:(ACK=", Ask(ServiceAdapter.Commands.Cmd, "T=", ServiceAdapter.Commands.CmdAns));
        // Code 2 follows an accepted T and code 20 follows the cancel (compare
        // TestStartCodeFollowsTheCommandAndItsAnswer).
        Assert.Contains("BATTEST:2\n", WaitMessage("BATTEST:2"));
        Assert.Equal("CT:(ACK=", Ask(ServiceAdapter.Commands.Cmd, "CT=", ServiceAdapter.Commands.CmdAns));
        Assert.Contains("BATTEST:20\n", WaitMessage("BATTEST:20"));
    }

    [Fact]
    public void OutletSwitchedByCommandIsReportedAndLogged()
    {
        // Only rows after this id are compared, in insertion order: the off command is logged as a
        // WARNING and the on command as a MSG.
        long startId = long.Parse(Svc.Db("SELECT max(id) FROM messages")[0]);
        Assert.Equal("SKOFF1:(ACK=", Ask(ServiceAdapter.Commands.Cmd, "SKOFF1=", ServiceAdapter.Commands.CmdAns));
        Assert.Contains("RELAY1:0\n", WaitMessage("RELAY1:0"));
        Assert.Equal("SKON1:(ACK=", Ask(ServiceAdapter.Commands.Cmd, "SKON1=", ServiceAdapter.Commands.CmdAns));
        Assert.Contains("RELAY1:1\n", WaitMessage("RELAY1:1"));
        Assert.Equal(new[] { "WARNING:Управляемый выход выключен по команде ПЭВМ", "MSG:Управляемый выход включен по команде ПЭВМ" },
            Svc.Db("SELECT msg FROM messages WHERE id > @id AND msg LIKE '%Управляемый выход%'", startId));
    }
}

public class ServiceTestsRules
{
    public ServiceTestsRules()
    {
        // An empty text for mode 'L' means that the message texts were never filled in this
        // process.
        if ((string)Svc.Call("Messages", "getMode", 'L') == "")// тексты сообщений заполняет MainThread.Init (или уже запущенная служба)
            MainThread.Init();
        Svc.ResetTest();
    }

    [Fact]
    public void MessageTextsReplacedFromFilesOfOnePhaseUps()
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory + "/";
        // Lines take the form <code> <"text"> in code page 1251; the finally block deletes both
        // files so that no later reload picks them up.
        File.WriteAllText(dir + "warning1.txt", "<0> <\"WARNING:Батарея отсутствует\">\r\n", Encoding.GetEncoding(1251));
        File.WriteAllText(dir + "fault1.txt", "<45> <\"ALARM:Сбой зарядки\">\r\n", Encoding.GetEncoding(1251));
        try
        {
            // Clearing messagesReloaded makes the next QMD answer load the texts again; that
            // answer reports 1/1 phases, and the asserted texts are the ones written to
            // warning1.txt and fault1.txt above.
            Svc.Set("MainThread", "messagesReloaded", false);
            Assert.True(Svc.Read("QMD", "INFO:", "(#############LG ###1000 70 1/1 230 230 02 12.0\r"));
            Assert.Equal("WARNING:Батарея отсутствует", Svc.Call("Messages", "getWarning", 0));
            Assert.Equal("ALARM:Сбой зарядки", Svc.Call("Messages", "getFault", "45"));
            Assert.Equal(1, Svc.Get("MainThread", "UpsInputPhase"));
        }
        finally
        {
            File.Delete(dir + "warning1.txt");
            File.Delete(dir + "fault1.txt");
        }
    }

    [Fact]
    public void QmdOfThreePhaseUpsLoadsTextsOnceAndSetsPhasesAndRelay()
    {
        Svc.Set("MainThread", "messagesReloaded", false);
        // Example: "(#############LG ###30000 70 3/1 …" is queued as "INFO:LG 30000 70 3/1 …" with
        // the '#' padding dropped, and 3/1 gives phases 3 and 1. With 30000 Ups_No_relay is set,
        // 1000 with 3/1 clears it, and 3/3 sets it again.
        Svc.Read("QMD", "INFO:", "(#############LG ###30000 70 3/1 230 230 02 12.0\r");
        Assert.True((bool)Svc.Get("MainThread", "messagesReloaded"));
        Assert.Equal(new object[] { 3, 1, true }, new[] { Svc.Get("MainThread", "UpsInputPhase"), Svc.Get("MainThread", "UpsOutputPhase"), Svc.Get("MainThread", "Ups_No_relay") });
        Svc.Read("QMD", "INFO:", "(#############LG ###1000 70 3/1 230 230 02 12.0\r");
        Assert.False((bool)Svc.Get("MainThread", "Ups_No_relay"));
        Svc.Read("QMD", "INFO:", "(#############LG ###1000 70 3/3 230 230 02 12.0\r");
        Assert.Equal(new object[] { 3, true }, new[] { Svc.Get("MainThread", "UpsOutputPhase"), Svc.Get("MainThread", "Ups_No_relay") });
        Assert.Equal(new[] { "INFO:LG 30000 70 3/1 230 230 02 12.0", "INFO:LG 1000 70 3/1 230 230 02 12.0", "INFO:LG 1000 70 3/3 230 230 02 12.0" }, Svc.Taken());
    }

    [Fact]
    public void QmodReportsOnlyChangedValidModes()
    {
        Svc.Set("MainThread", "MODE", '-');
        // The repeated B adds nothing, and "(LX" is not accepted as a mode, so MODE stays 'B'.
        Svc.Read("QMOD", "MODE:", "(B\r");
        Svc.Read("QMOD", "MODE:", "(B\r");
        Svc.Read("QMOD", "MODE:", "(LX\r");
        Assert.Equal(new[] { "RAWMODE:B", "WARNING:Автономный режим" }, Svc.Taken());
        Assert.Equal('B', Svc.Get("MainThread", "MODE"));
    }

    [Fact]
    public void QwsReportsChangedFlags()
    {
        Svc.Set("MainThread", "current_flags", new byte[256]);
        CommandProccessor.cmdSwitchOff = false;
        string zero = new string('0', 64);
        // The 64 characters are flags. This answer sets flags 7 and 14 (seven zeros, then
        // "1000000100") and gives two WARNING lines, and the all-zero answer turns both off. The
        // third answer sets flag 14 again while cmdSwitchOff is true, so nothing is reported and
        // cmdSwitchOff is cleared.
        Svc.Read("QWS", null, "(" + zero.Substring(0, 7) + "1000000100" + zero.Substring(17) + "\r");
        Svc.Read("QWS", null, "(" + zero + "\r");
        CommandProccessor.cmdSwitchOff = true;// выключение по команде ПЭВМ не сообщается
        Svc.Read("QWS", null, "(" + zero.Substring(0, 14) + "1" + zero.Substring(15) + "\r");
        Assert.Equal(new[] { "WARNING:Низкое напряжение батареи", "WARNING:Дистанционное выключение по команде AS/400",
            "WARNING OFF:Низкое напряжение батареи", "WARNING OFF:Дистанционное  выключение" }, Svc.Taken());
        Assert.False(CommandProccessor.cmdSwitchOff);
    }

    [Fact]
    public void QfsReportsNewFaultOnlyInFaultMode()
    {
        // With no earlier fault code, the first fault seen in mode F is new; the same answer in
        // mode L gives nothing, and a repeat in F is not reported again.
        Svc.Set("MainThread", "alarm_code", null);
        Svc.Set("MainThread", "MODE", 'L');
        Svc.Read("QFS", null, "(1 230.0 50.0\r");
        Svc.Set("MainThread", "MODE", 'F');
        Svc.Read("QFS", null, "(1 230.0 50.0\r");
        Svc.Read("QFS", null, "(1 230.0 50.0\r");
        Assert.Equal(new[] { "ALARM:Ошибка запуска внутренней шины" }, Svc.Taken());
    }

    [Fact]
    public void Qsk1ReportsRelayChangesAndWhoMadeThem()
    {
        // '-' is no known state, so the first answer counts as a change. cmdRelayOff makes the off
        // a PC command; the later on, with cmdRelayOn false, is logged without that wording.
        // RELAY1 lines go out on every answer, the text only on a change.
        Svc.Set("MainThread", "relay1State", '-');
        CommandProccessor.cmdRelayOff = true;
        CommandProccessor.cmdRelayOn = false;
        Svc.Read("QSK1", "RELAY1:", "(0\r");
        Svc.Read("QSK1", "RELAY1:", "(1\r");
        Svc.Read("QSK1", "RELAY1:", "(1\r");
        Assert.Equal(new[] { "WARNING:Управляемый выход выключен по команде ПЭВМ", "RELAY1:0", "MSG:Управляемый выход включен", "RELAY1:1", "RELAY1:1" }, Svc.Taken());
    }

    [Fact]
    public void QgsPassesChangedTestFlagsToCommandProccessor()
    {
        Svc.Set("MainThread", "lastQGSFlags", "");
        // The last field holds the flags. The same flags twice give BATTEST:1 only once, while
        // every answer, even the short one, gives a MEASURE line.
        string qgs = "(220.2 50.0 220.0 50.0 027.0 100 345.8 344.9 241.0 241.5 045.0 000000010000\r";
        Svc.Read("QGS", "MEASURE:", qgs);
        Svc.Read("QGS", "MEASURE:", qgs);
        Svc.Read("QGS", "MEASURE:", "(220.2 50.0\r");
        var queue = Svc.Taken();
        Assert.Equal(1, queue.Count(m => m == "BATTEST:1"));
        Assert.Equal(3, queue.Count(m => m.StartsWith("MEASURE:")));
    }

    [Fact]
    public void NakAndMalformedAnswersAreDropped()
    {
        // NAK and unparsable answers return false and queue nothing; a valid answer is queued with
        // the pipe prefix and without "(" and "\r".
        Assert.False(Svc.Read("QRI", "U:", "(NAK\r"));
        Assert.False(Svc.Read("QMD", "INFO:", "(garbage\r"));
        Assert.True(Svc.Read("QRI", "U:", "(225.5 002 011.5 50.0\r"));
        Assert.Equal(new[] { "U:225.5 002 011.5 50.0" }, Svc.Taken());
    }

    [Fact]
    public void TestStartCodeFollowsTheCommandAndItsAnswer()
    {
        // Each row is a command, the UPS answer and the expected code: accepted T, TL and T10 give
        // 2, 3 and 4, and a refused T gives 1 once mode T is reported.
        foreach (var c in new[] { new[] { "T", "(ACK", "2" }, new[] { "TL", "(ACK", "3" }, new[] { "T10", "(ACK", "4" }, new[] { "T", "(NAK", "1" } })
        {
            Svc.ResetTest();
            CommandProccessor.ParseCommand(c[0], c[1]);
            Assert.True(CommandProccessor.onModeChanged('T', null));
            Assert.Contains("BATTEST:" + c[2], Svc.Taken());
        }
    }

    [Fact]
    public void TestEndCodes()
    {
        CommandProccessor.ParseCommand("T", "(ACK");
        CommandProccessor.onModeChanged('T', null);
        CommandProccessor.onQGSChange("000000000001");// заряд закончен, ждем QWS
        CommandProccessor.onQWS();
        Assert.Contains("BATTEST:10", Svc.Taken());

        Svc.ResetTest();
        CommandProccessor.ParseCommand("T", "(ACK");
        CommandProccessor.onModeChanged('T', null);
        // A missing-battery warning during the test turns its end, on the next flag change, into
        // code 12.
        CommandProccessor.onQWSChange(0, true, "WARNING:Батарея не подключена");
        CommandProccessor.onQGSChange("000000000010");
        Assert.Equal(new[] { "BATTEST:2", "WARNING:Начало 10-секундного тестирования батареи", "MSG:Тестирование батареи завершено", "WARNING:Батарея не подключена", "BATTEST:12" }, Svc.Taken());

        Svc.ResetTest();
        CommandProccessor.ParseCommand("T", "(ACK");// режим T так и не наступил
        // Mode T never came after the accepted T; nine unchanged flag polls end the test with code
        // 11 and nothing else.
        for (int i = 0; i < 9; i++) CommandProccessor.onQGSNoChange("000000000000");
        Assert.Equal(new[] { "BATTEST:11" }, Svc.Taken());
    }

    [Fact]
    public void OtherPollerReportsLossOnlyOfEstablishedConnection()// RequestThread: неудачная проба порта до связи не тревога
    {
        // Before any connection a failed USB probe stays silent; after onConnect(true) the same
        // call reports the loss.
        Svc.Set("MessageParser", "connectionState", false);
        Svc.Call("RequestThread", "disconnectUsb");
        Assert.Empty(Svc.Taken());
        MessageParser.onConnect(true);
        Svc.Call("RequestThread", "disconnectUsb");
        Assert.Equal(new[] { "MSG:Соединение установлено", "USB:ON", "ALARM:Соединение прервано" }, Svc.Taken());
    }

    [Fact]
    public void EventLogKeptInDatabase()
    {
        // On the emptied table the first initTable logs one clearing message and the second adds
        // none, so the log holds exactly that line and the inserted event.
        Svc.Db("DELETE FROM messages");
        Svc.Call("SQLiteAdapter", "initTable");
        Svc.Call("SQLiteAdapter", "initTable");
        Svc.Call("SQLiteAdapter", "InsertEvent", "WARNING:Автономный режим");
        Assert.Equal(new[] { "MSG:Журнал событий очищен", "WARNING:Автономный режим" }, Svc.Db("SELECT msg FROM messages"));
    }
}
