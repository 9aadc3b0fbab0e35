/*
 * Runs the agent's main window inside the test process and checks what it shows and stores.
 * MainForm builds frmMain on a dedicated STA thread with a message loop, stops the form's
 * service-receive thread before the loop starts, and waits for Shown. Tests then reach private
 * fields by reflection and run methods and handlers on the UI thread through synchronous Invoke.
 * frmMainTests gets a MainForm from its class fixture and restarts the receive loop itself against
 * the running service. frmMainTestsRules uses the instance shared by the "Agent main window"
 * collection and feeds parserMSG strings and message-table rows directly. Modal dialogs are
 * answered by a WinForms timer that picks the newest modal form not yet answered.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using garmeLin;
using Xunit;

// Главное окно агента на своем потоке с циклом сообщений, как при запуске программы
public class MainForm : IDisposable
{
    /// <summary>
    /// Instance members of any visibility, since most of frmMain's handlers and fields are private.
    /// </summary>
    const BindingFlags All = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
    public frmMain Form;
    readonly Thread ui;

    public MainForm()
    {
        // Trailing separators are trimmed so that paths built as _appPath plus "/data.db" come out
        // with a single slash.
        Global._appPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
        // libgdiplus под Xvfb изредка не может создать буфер отрисовки (X11 BadValue); без обработчика
        // ошибка отрисовки роняет процесс тестов, а проверяются значения, а не пиксели
        Application.ThreadException += delegate { };
        // Signalled from the UI thread when the form is first shown; the constructor waits up to
        // 30 seconds for it.
        var shown = new ManualResetEvent(false);
        ui = new Thread(() =>
        {
            Form = new frmMain();
            // Runs on the UI thread before Application.Run, so the message loop starts only after
            // the receive thread has ended.
            var receive = (Thread)Get("_receiveThread");// обмен со службой тест запускает сам, когда она работает
            Stop(receive);
            Form.Shown += delegate { shown.Set(); };
            Application.Run(Form);
        });
        ui.SetApartmentState(ApartmentState.STA);
        // Not a background thread; Dispose closes the form and joins it.
        ui.Start();
        Assert.True(shown.WaitOne(30000));
    }

    // Abort только что запущенного потока роняет Mono; прерывание, пойманное внутри parserMSG, повторяется
    public static void Stop(Thread receive) { while (!receive.Join(500)) receive.Interrupt(); }

    /// <summary>
    /// Get and Set touch the field directly from the calling thread; controls read through them are
    /// accessed inside Run.
    /// </summary>
    public object Get(string field) { return typeof(frmMain).GetField(field, All).GetValue(Form); }
    public void Set(string field, object value) { typeof(frmMain).GetField(field, All).SetValue(Form, value); }
    public void Run(Action act) { Form.Invoke(new MethodInvoker(act)); }
    /// <summary>
    /// Invoke blocks until the method has run on the UI thread, so result is set before it is
    /// returned; exceptions come back wrapped by reflection.
    /// </summary>
    public object Call(string method, params object[] args)
    {
        object result = null;
        Run(() => result = typeof(frmMain).GetMethod(method, All).Invoke(Form, args));
        return result;
    }
    /// <summary>
    /// Event handlers take a sender and EventArgs; the sender passed is null.
    /// </summary>
    public void Click(string handler) { Call(handler, null, EventArgs.Empty); }
    /// <summary>
    /// Each message gets its own Invoke and is parsed in the given order.
    /// </summary>
    public void Parse(params string[] msgs) { foreach (var m in msgs) Call("parserMSG", m); }
    public string Text(string control) { string t = null; Run(() => t = ((Control)Get(control)).Text); return t; }
    public bool Visible(string control) { bool v = false; Run(() => v = ((Control)Get(control)).Visible); return v; }

    // нажимает кнопку и отвечает на ее модальное окно (вопрос MessageBox или выбор файла) действием answer
    public void ClickAndAnswer(string handler, Action<Form> answer)
    {
        Run(() =>
        {
            // A WinForms timer ticks on the UI thread, and the modal dialog's own message loop
            // keeps it ticking while Click is blocked inside Invoke.
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            var answered = new System.Collections.Generic.List<Form>();
            timer.Tick += delegate// самое новое модальное окно; окно, оставшееся от других тестов, не мешает
            {
                // The answered list keeps a dialog that stays open after an answer from being
                // handled again, and LastOrDefault picks the most recently opened one.
                Form modal = Application.OpenForms.Cast<Form>().LastOrDefault(f => f != Form && f.Modal && !answered.Contains(f));
                if (modal == null) return;
                answered.Add(modal);
                // An answer that throws is ignored so the timer keeps watching for the next modal
                // form.
                try { answer(modal); } catch { }
            };
            timer.Start();
            // The timer is disposed when the handler returns, whether or not a dialog appeared.
            try { Click(handler); }
            finally { timer.Dispose(); }
        });
    }

    /// <summary>
    /// Setting DialogResult on a modal form closes it with that result, which the handler reads as
    /// a yes.
    /// </summary>
    public void ClickAndAnswerYes(string handler) { ClickAndAnswer(handler, f => f.DialogResult = DialogResult.Yes); }

    public Form[] Balloons()// извещения пиктограммы в трее (в Mono - окна)
    {
        Form[] forms = null;
        // Balloons are recognised by their type name alone.
        Run(() => forms = Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "BalloonWindow").ToArray());
        return forms;
    }

    public string[][] LogRows()// номер, текст, пиктограмма
    {
        string[][] rows = null;
        // Sub-items 1 and 2 hold the row number and the text, and ImageIndex gives the icon.
        Run(() => rows = ((ListView)Get("listViewMessages")).Items.Cast<ListViewItem>()
            .Select(i => new[] { i.SubItems[1].Text, i.SubItems[2].Text, i.ImageIndex.ToString() }).ToArray());
        return rows;
    }

    public void Dispose()
    {
        // Cleared so that Close does not ask for confirmation, then set back for the tests that
        // follow.
        Global.askOnClose = false;
        Run(Form.Close);
        ui.Join(10000);
        Global.askOnClose = true;
        // Stops whatever RemoteShutdowner.main refers to once the form is closed.
        RemoteShutdowner.main.Stop();
    }
}

[CollectionDefinition("Agent main window")]
public class MainFormCollection : ICollectionFixture<MainForm> { }

// служба запускается в процессе один раз: повторный запуск после Thread.Abort ненадежен
[CollectionDefinition("UPS service running")]
public class RunningServiceCollection : ICollectionFixture<RunningService> { }

/// <summary>
/// Uses its own MainForm from the class fixture, not the one shared by the "Agent main window"
/// collection, and runs inside the running-service collection.
/// </summary>
[Collection("UPS service running")]
public class frmMainTests : IClassFixture<MainForm>
{
    readonly MainForm main;
    /// <summary>
    /// The RunningService fixture is only requested, not stored.
    /// </summary>
    public frmMainTests(MainForm main, RunningService service) { this.main = main; }

    [Fact]
    public void MonitorShowsWhatTheServiceReadsFromTheEmulatedUps()
    {
        // Opens the monitor page first so its labels are the ones being filled.
        main.Click("pictureBoxMonitor_Click");
        // The test starts the receive loop itself, because MainForm stopped the form's own receive
        // thread.
        var receive = new Thread(() => main.Form.GetType().GetMethod("ReceiveThreadFunction", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(main.Form, null));
        receive.IsBackground = true;
        receive.Start();
        try
        {
            // Polls up to 150 times with 200 ms between tries, about 30 seconds, until the
            // parameters and the three-phase layout have arrived.
            for (int i = 0; i < 150 && !(Global.paramUpdated == 2 && main.Text("label4") == "60" && main.Text("labelOutputVoltage3Ph") == "220,0 В" && main.Visible("groupOutput3Ph_1") && !main.Visible("groupOutput3Ph_3")); i++)
                Thread.Sleep(200);
        }
        finally { MainForm.Stop(receive); }
        Assert.Equal("Режим: дежурный", main.Text("labelWorkMode"));
        // paramUpdated is compared as the uint 2u, matching its field type.
        Assert.Equal(new object[] { "1000LG 3/1", 3, 1, 2u }, new object[] { Global._model, Global.input_phase, Global.output_phase, Global.paramUpdated });
        Assert.Equal(new[] { true, true, false, false }, new[] { "groupBoxMonitor3Ph", "groupOutput3Ph_1", "groupOutput3Ph_3", "groupBoxMonitor" }.Select(main.Visible));
        Assert.Equal(new[] { "220,2 В", "50,0 Гц", "220,0 В", "100,0 %", "27,0 А", "241,0 В", "45,0 °C", "60" },
            new[] { "labelInputVoltage", "labelInputFrequency3Ph", "labelOutputVoltage3Ph", "labelOutputPower3Ph", "labelOutputCurrent3Ph", "labelBatteryVoltageP3Ph", "labelTemperature3Ph", "label4" }.Select(main.Text));
        // Same compares references, so the picture must be exactly the cached bitmap at index 49,
        // not an equal copy.
        Assert.Same(((System.Drawing.Bitmap[])main.Get("_batteryBitmaps"))[49], ((PictureBox)main.Get("pictureBoxBattery")).Image);// заряд 50%
        Assert.Contains(main.LogRows(), r => r[1] == "Соединение установлено");
    }
}

[Collection("Agent main window")]
public class frmMainTestsRules
{
    readonly MainForm main;
    public frmMainTestsRules(MainForm main) { this.main = main; }

    [Fact]
    public void StatisticsPageCountsEventsAndResetsCounters()
    {
        // Counters are cleared first, with the confirmation answered Yes, so the counts below come
        // from the two added rows only.
        main.ClickAndAnswerYes("pictureBoxClearCount_Click");
        sqliteHelper.addMessage("WARNING:Автономный режим");
        sqliteHelper.addMessage("ALARM:Перегрузка");
        main.Click("pictureBoxStat_Click");
        main.Call("updateData");
        // The warning and the alarm make 2 in total; the autonomous-mode warning counts as battery
        // mode, and nothing counts as EPO.
        Assert.Equal(new[] { "2", "1", "1", "0" }, new[] { "labelTotalAlarms", "labelBatteryMode", "labelOverload", "labelEPO" }.Select(main.Text));
        Assert.Equal("Отсчет событий начат с " + DateTime.Now.ToString("dd.MM.yyyy"), main.Text("labelStartLogDate"));
        main.ClickAndAnswerYes("pictureBoxClearCount_Click");
        main.Call("updateData");
        Assert.Equal(new[] { "0", "0", "0" }, new[] { "labelTotalAlarms", "labelBatteryMode", "labelOverload" }.Select(main.Text));
    }

    [Fact]
    public void LogPageListsEventsNewestFirstAndClears()
    {
        sqliteHelper.addMessage("MSG:Старое событие");
        // Clearing the log writes its own entry, which appears as the oldest row in the expected
        // list.
        main.ClickAndAnswerYes("pictureBoxClearLog_Click");
        sqliteHelper.addMessage("WARNING:Автономный режим");
        // The hidden RAWMODE row leaves the shown numbers contiguous: 3 for the warning and 4 for
        // the alarm cancel.
        sqliteHelper.addMessage("RAWMODE:L");// неизвестный вид не показывается
        sqliteHelper.addMessage("ALARM OFF:Перегрузка");
        main.Click("pictureBoxLog_Click");
        main.Call("updateMessages");
        // Newest first; the alarm cancel and the log-cleared rows use image 0, and the warning
        // uses image 1.
        Assert.Equal(new[] { new[] { "4", "Отмена аварии:Перегрузка", "0" }, new[] { "3", "Автономный режим", "1" }, new[] { "2", " Журнал событий очищен", "0" } }, main.LogRows());
    }

    [Fact]
    public void LogExportedToCsv()
    {
        // Fixed temporary path, deleted before and after the export so a stale file cannot satisfy
        // the test.
        string path = Path.Combine(Path.GetTempPath(), "frmMainTests.csv");
        File.Delete(path);
        // With the table emptied, the three rows added next are numbered 1 to 3 in the export.
        sqliteHelper.cleanTable("messages");
        sqliteHelper.addMessage("ALARM:Перегрузка");
        sqliteHelper.addMessage("MODE:Дежурный режим");
        sqliteHelper.addMessage("WARNING OFF:Автономный режим");
        main.ClickAndAnswer("pictureBoxExportLog_Click", dialog =>// имя файла в поле диалога и кнопка сохранения
        {
            // The save dialog's file-name box is found by its default text log and replaced with
            // the full path.
            dialog.Controls.OfType<ComboBox>().First(c => c.Text == "log").Text = path;
            ((Button)dialog.AcceptButton).PerformClick();
        });
        // The file is read back as windows-1251 so the Cyrillic header and messages compare
        // correctly.
        var lines = File.ReadAllLines(path, Encoding.GetEncoding("windows-1251"));
        Assert.Equal("№;Уровень важности;Сообщение;Дата поступления;Время поступления", lines[0]);
        // Only number, level and message are compared, because the date and time columns vary; the
        // ALARM row gets level 2, and the MODE and WARNING OFF rows get 0.
        Assert.Equal(new[] { "1;2;Перегрузка", "2;0;Дежурный режим", "3;0;Отмена:Автономный режим" }, lines.Skip(1).Select(l => string.Join(";", l.Split(';').Take(3))));
        // The export writes dates as yyyy.MM.dd, unlike the dd.MM.yyyy used on the statistics
        // page.
        Assert.StartsWith("1;2;Перегрузка;" + DateTime.Now.ToString("yyyy.MM.dd") + ";", lines[1]);
        File.Delete(path);
    }

    /// <summary>
    /// Searches the public fields of the three global objects by name and returns the first match
    /// as text. Any other name falls back to BatteryTestManager.lastResult, which is how the
    /// BATTEST case is checked.
    /// </summary>
    static string Value(string field)
    {
        foreach (object o in new object[] { Global.curParameters, Global.curInfo, Global.curRelays })
        {
            var f = o.GetType().GetField(field);
            if (f != null) return f.GetValue(o).ToString();
        }
        return BatteryTestManager.lastResult;
    }

    [Theory]
    [InlineData("U:264 176", "maxInputVoltage=264 minInputVoltage=176")]
    [InlineData("F:55.0 45.0", "maxInputFrenq=55.0 minInputFrenq=45.0")]
    [InlineData("HE:215 000", "maxEcoVoltage=215 minEcoVoltage=0")]
    [InlineData("NOM:230.0 002 011.5 50.0", "nomOutputVoltage=230 nomOutputFrenq=50,0 nomOutputVoltage_min=208 minEcoVoltage_min=207")]
    [InlineData("QBV:012.0 06 01 050 060", "batnomV=12.0 batgrp=1 batcap=50 battime=60")]
    [InlineData("QBTAH:1 0075", "batfullcapacity=75")]
    [InlineData("T_RELAY1:005", "t_relay1=5")]
    [InlineData("RELAY1:0", "s_relay1=0")]
    [InlineData("MEASURE:220.2 50.0 221.0 49.9 027.0 100 345.8 344.9 241.0 241.5 045.0 100000000000", "inputVoltage=220,2 inputFrenq=50,0 outputVoltage=221,0 outputFrenq=49,9 outputCurrent_Sum=27,0 outputLoad=100,0 batteryPlusVoltage=241,0 temperature=45,0")]
    [InlineData("MEAS_3PH_IV:230.1 230.2 230.3 400.1 400.2 400.3", "inputVoltage_L1=230,1 inputVoltage_L3=230,3 inputLineVoltage_L1L2=400,1 inputLineVoltage_L3L1=400,3")]
    [InlineData("MEAS_3PH_OV:220.1 220.2 220.3 380.1 380.2 380.3", "outputVoltage_L2=220,2 outputLineVoltage_L2L3=380,2")]
    [InlineData("MEAS_3PH_OC:010.0 011.0 012.0", "outputCurrent_L1=10,0 outputCurrent_L3=12,0")]
    [InlineData("MEAS_3PH_LD:010 020 030 020", "outputLoad_L1=10,0 outputLoad_L3=30,0 outputLoad_Avg=20,0")]
    [InlineData("MEAS_3PH_BV:225.1 225.2 225.3 390.1 390.2 390.3", "inputBypassVoltage_L3=225,3 inputBypassLineVoltage_L1L2=390,1")]
    [InlineData("MEAS_3PH_BF:50.1", "inputBypassFrenq=50,1")]
    [InlineData("BATTEST:13", "lastResult=Неисправность_батареи")]
    public void MessageKindSetsItsValues(string msg, string expected)
    {
        // Fresh objects keep values set by one case from satisfying the next.
        Global.curParameters = new upsParameters();
        Global.curRelays = new upsRelay();
        main.Call("ResetData");
        // Set after ResetData so the model is in place when the NOM case is parsed.
        Global._model = "6000RE";// NOM берет границы по модели
        main.Parse(msg);
        // Each expected pair is name=value, split on spaces. An underscore in the value stands for
        // a space, so lastResult=Неисправность_батареи compares against the two-word text. Field
        // names such as nomOutputVoltage_min keep their underscores, since only pair[1] is
        // changed.
        foreach (var pair in expected.Split(' ').Select(p => p.Split('=')))
            Assert.Equal(pair[0] + "=" + pair[1].Replace('_', ' '), pair[0] + "=" + Value(pair[0]));
    }

    [Fact]
    public void ModeAndConnectionLossChangeTheCaption()
    {
        main.Parse("RAWMODE:T");
        // The caption, the mode letter and the status text are all set from the single RAWMODE
        // letter T.
        Assert.Equal(new object[] { "Режим: тестирование батареи", 'T', "Тестирование батареи" }, new object[] { main.Text("labelWorkMode"), Global._ups_mode, Global.curInfo.ups_status });
        Form[] balloons = main.Balloons();
        Assert.NotEmpty(balloons);// смена режима
        // The same mode twice produces no balloon beyond those already open.
        main.Parse("RAWMODE:T");// тот же режим: извещения о смене нет
        Assert.Empty(main.Balloons().Except(balloons));
        // A connection-loss alarm must reset connect from 2 to 0u and set the mode letter to '-'.
        Global.connect = 2;
        main.Parse("ALARM:Соединение прервано");
        Assert.Equal(new object[] { "Режим: нет связи", 0u, '-' }, new object[] { main.Text("labelWorkMode"), Global.connect, Global._ups_mode });
    }

    [Theory]
    [InlineData("OLHV2K0 2000 80 1/1 230 230 06 12.0", "2000RE", 2000, "RE", 1, 1)]
    [InlineData("G2-10K 10000 90 3/1 230 230 16 12.0", "10000RE", 10000, "RE", 3, 1)]
    [InlineData("L 1000 70 1/1 230 230 02 12.0", "1000L", 1000, "RX", 1, 1)]
    [InlineData("X 1000 70 1/1 230 230 03 12.0", "1000G", 1000, "TG", 1, 1)]// батарея 3 x 12 В
    [InlineData("LG 20000 70 3/3 230 230 02 12.0", "20000LG 3/3", 20000, "T", 3, 3)]
    public void InfoGivesModelPowerTypeAndPhases(string info, string model, int power, string type, int inPhase, int outPhase)
    {
        // _lastModel is emptied before each case so state from an earlier INFO cannot carry over.
        main.Set("_lastModel", "");
        main.Parse("INFO:" + info);
        // The phase field of the INFO string, for example 3/1, gives input_phase 3 and
        // output_phase 1.
        Assert.Equal(new object[] { model, power, type, inPhase, outPhase }, new object[] { Global._model, Global._power, Global._modelType, Global.input_phase, Global.output_phase });
    }

    [Theory]
    [InlineData("", 0, "0")]
    [InlineData("", 1, "0,0")]
    [InlineData("045", 0, "45")]
    [InlineData("000.25", 1, "0,2")]
    [InlineData("5", 1, "5,0")]
    [InlineData("1.5", 2, "1,50")]
    public void StringFormatGivesDecimals(string s, int decimals, string expected)
    {
        // An empty string gives zero at the requested precision, and the cases show "000.25" at
        // one decimal giving "0,2".
        Assert.Equal(expected, main.Call("StringFormat", s, decimals));
    }

    [Fact]
    public void FlagLettersBetweenEAndDSetTheFlags()
    {
        // Cleared so the first FLAG string is not taken for a repeat of an earlier one.
        main.Set("_oldFlags", "");
        main.Parse("FLAG:EpbDeg");
        // Letters after E are set and letters after D are cleared, so p and b read true while e
        // and g read false.
        Assert.Equal(new[] { true, true, false, false }, "pbeg".Select(Global.curConfigFlag.GetFlag));
        // Flag p is cleared on the copy and applied, so re-parsing the same string would have to
        // set it again.
        Global.curConfigFlag.SetFlagOnCopy('p', false);
        Global.curConfigFlag.applyCopy();
        main.Parse("FLAG:EpbDeg");// та же строка не разбирается заново
        Assert.False(Global.curConfigFlag.GetFlag('p'));
    }
}
