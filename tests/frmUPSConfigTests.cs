/*
 * Opens the UPS settings dialog modally, the way the main window does, and drives its controls
 * from the Shown handler. The tests check what is saved to the config table, which commands reach
 * the service adapter, and how schedule items are stored, run and removed. The constructor
 * snapshots four config values and prepares ShutdownManager, RemoteShutdowner.main, the model and
 * the adapter. Dispose writes the snapshot back and reloads the shutdown settings. Show closes the
 * dialog after the action and rethrows any exception the action raised, so a failure inside Shown
 * fails the test after ShowDialog returns.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Windows.Forms;
using garmeLin;
using garmeLin.Forms;
using Xunit;

public class frmUPSConfigTests : IDisposable
{
    static readonly string[] keys = { "shutdown_time", "shutdown_type", "remote_port", "allow_alarm" };
    string[] saved;

    public frmUPSConfigTests()
    {
        Agent.Open();
        sqliteHelper.createTestSheduleTable();// frmMain делает это через BatteryTestManager.Init
        saved = keys.Select(sqliteHelper.getConfig).ToArray();
        ShutdownManager.Init();
        RemoteShutdowner.main = new RemoteShutdowner();
        RemoteShutdowner.main.LoadConfig();
        // A model whose outlet can be switched; the outlet refusal test changes it to 6000RE.
        Global._model = "1K";
        Ups_Service.ServiceAdapter.Reset();
    }

    public void Dispose()
    {
        for (int i = 0; i < keys.Length; i++) sqliteHelper.updateConfig(keys[i], saved[i]);
        sqliteHelper.saveConfig();
        ShutdownManager.Init();
    }

    // открывает окно, как frmMain, и выполняет act, когда оно показано
    static frmUPSConfig Show(Action<frmUPSConfig> act, Action onUpdate = null)
    {
        // Holds an exception thrown by the action so it can be rethrown outside the dialog's
        // message loop.
        Exception error = null;
        frmUPSConfig config = new frmUPSConfig();
        if (onUpdate != null) config.onUpdateMessages += new frmUPSConfig.dOnUpdateMessages(onUpdate);
        config.Shown += delegate
        {
            try { act(config); }
            catch (Exception e) { error = e; }
            config.Close();
        };
        // ShowDialog blocks until the Shown handler closes the form.
        config.ShowDialog();
        config.Dispose();
        if (error != null) throw error;
        // The form is returned after Dispose; the tests only read setData from it.
        return config;
    }

    /// <summary>
    /// Searches all nested controls and takes the first match; an index error results when the name
    /// is absent.
    /// </summary>
    static T Find<T>(Form f, string name) where T : Control { return (T)f.Controls.Find(name, true)[0]; }

    static void Click(Form f, string name)
    {
        Button b = Find<Button>(f, name);
        TabPage page = b.Parent as TabPage;
        // PerformClick raises Click only for a button that can be selected, so a button on a
        // hidden tab page needs its page selected first.
        if (page != null) ((TabControl)page.Parent).SelectedTab = page;
        b.PerformClick();
    }

    static string Sent()// команда, полученная службой
    {
        Ups_Service.ServiceAdapter.Commands type;
        string msg;
        return Ups_Service.ServiceAdapter.Read(out type, out msg) && type == Ups_Service.ServiceAdapter.Commands.Cmd ? msg : null;
    }

    static string Stored(string parameter)// значение прямо из таблицы config
    {
        // Reads the database file directly, so the values are those actually written and not
        // sqliteHelper's cached ones.
        using (var cnn = new SQLiteConnection("Data Source=" + Global._appPath + "/data.db"))
        using (var cmd = new SQLiteCommand("SELECT value FROM config WHERE parameter=@p", cnn))
        {
            cnn.Open();
            cmd.Parameters.AddWithValue("@p", parameter);
            // Null when the parameter has no row.
            return cmd.ExecuteScalar() as string;
        }
    }

    [Fact]
    public void OkSavesSettingsThatAreLoadedBack()
    {
        frmUPSConfig config = Show(f =>
        {
            Find<NumericUpDown>(f, "numericTime").Value = 1234;
            Find<ComboBox>(f, "comboType").SelectedIndex = 1;
            Find<NumericUpDown>(f, "numericPort").Value = 10123;
            Find<CheckBox>(f, "checkAlarm").Checked = true;
            Click(f, "buttonOK");
        });
        // Saving settings alone leaves setData false, whereas sending commands sets it.
        Assert.False(config.setData);
        Assert.Equal(new[] { "1234", "1", "10123", "true" }, keys.Select(Stored));
        // Zeroed first so the following assertion proves that Init reloaded the saved value.
        ShutdownManager.shutdown_time = 0;
        ShutdownManager.Init();
        Assert.Equal(1234, ShutdownManager.shutdown_time);
        Assert.Equal(1, ShutdownManager.shutdown_type);
        RemoteShutdowner rs = new RemoteShutdowner();
        rs.LoadConfig();
        Assert.Equal(10123, rs.port);
        Assert.Equal("true", Global.Config.allow_alarm);
    }

    [Fact]
    public void EachActionSendsItsCommandAndLogsIt()
    {
        int updates = 0;
        var sent = new List<string>();
        frmUPSConfig config = Show(f =>
        {
            // The 7 minutes set here reappear in the user-test command expected below as T07=.
            Find<NumericUpDown>(f, "numericTestMinutes").Value = 7;
            foreach (string b in new[] { "buttonRelayOn", "buttonRelayOff", "buttonTest10s", "buttonTestLow", "buttonTestUser", "buttonTestCancel" })
            {
                Click(f, b);
                // Reading after each click pairs every button with the single command it queued.
                sent.Add(Sent());
            }
        }, () => updates++);
        Assert.Equal(new[] { "SKON1=", "SKOFF1=", "T=", "TL=", "T07=", "CT=" }, sent);
        // Each of the six buttons raises onUpdateMessages once.
        Assert.Equal(6, updates);
        Assert.True(config.setData);
        Assert.Equal("MSG:Отправлена команда: отмена теста батареи", sqliteHelper.getMessages().Last().msg);
    }

    [Fact]
    public void OutletIsRefusedWhereUpsCannotSwitchIt()
    {
        // On this model both outlet buttons are disabled, so PerformClick raises nothing and no
        // command or update follows.
        Global._model = "6000RE";
        bool enabled = true;
        string sent = "";
        frmUPSConfig config = Show(f =>
        {
            enabled = Find<Button>(f, "buttonRelayOn").Enabled || Find<Button>(f, "buttonRelayOff").Enabled;
            Click(f, "buttonRelayOn");
            sent = Sent();
        });
        Assert.False(enabled);
        Assert.Null(sent);
        Assert.False(config.setData);
    }

    [Fact]
    public void ScheduledItemIsStoredRunsWhenDueAndIsRemoved()
    {
        // Starts from an empty schedule so Assert.Single below sees only the added item.
        sqliteHelper.removeAllFromSheduleTable();
        List<TTTItem> added = null;
        string sent = null;
        Show(f =>
        {
            Find<ComboBox>(f, "comboPeriod").SelectedIndex = (int)TTTItem.periods.weekly;
            // Index 6 is Sunday in the combo, yet it is stored as DayOfWeek.Sunday, whose value is
            // 0.
            Find<ComboBox>(f, "comboWeekDay").SelectedIndex = 6;// воскресенье
            Find<NumericUpDown>(f, "numericHour").Value = 3;
            // 3:15 is stored as minutes since midnight: 3 * 60 + 15 = 195.
            Find<NumericUpDown>(f, "numericMinute").Value = 15;
            Find<ComboBox>(f, "comboMethod").SelectedIndex = (int)TTTItem.methods.testUser;
            Find<NumericUpDown>(f, "numericUserTime").Value = 12;
            Click(f, "buttonSheduleAdd");
            added = sqliteHelper.readTestSheduleTable();
            Global._ups_mode = 'L';
            BatteryTestManager.onUPSModeChange('L');
            // With mode L and no test running, checking at the item's own nextTime makes the
            // manager send the scheduled user test, T12= for 12 minutes.
            BatteryTestManager.isTesting = false;
            BatteryTestManager.check(added[0].nextTime);// расписание менеджера перечитано
            sent = Sent();
            // The item must be selected in the list before Remove can delete it.
            Find<ListBox>(f, "listShedule").SelectedIndex = 0;
            Click(f, "buttonSheduleRemove");
        });
        TTTItem item = Assert.Single(added);
        Assert.Equal(TTTItem.periods.weekly, item.period);
        Assert.Equal((long)DayOfWeek.Sunday, item.period_arg);
        Assert.Equal(3 * 60 + 15, item.period_time);
        Assert.Equal("T12=", sent);
        Assert.Empty(sqliteHelper.readTestSheduleTable());
    }
}
