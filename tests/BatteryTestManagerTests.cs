/*
 * Tests the agent's battery test scheduler directly. Each test adds items to the schedule table
 * through Schedule, calls BatteryTestManager.check with a chosen time, and reads what reached the
 * service side through Sent. Agent and service state are static, so the constructor's order
 * matters: it opens the adapter and database first, leaves the scheduler in mode 'L' with no test
 * running, and calls Reset last so that commands sent during setup are not seen by a test.
 */
using System;
using System.Linq;
using garmeLin;
using Xunit;

public class BatteryTestManagerTests : IDisposable
{
    public BatteryTestManagerTests()
    {
        Agent.Open();
        BatteryTestManager.Init();
        BatteryTestManager.Stop();// проверки вызывает сам тест
        sqliteHelper.removeAllFromSheduleTable();
        // Reload follows the table clear, so the loaded schedule matches the now empty table.
        BatteryTestManager.Reload();
        // Code 10 leaves isTesting false (see BattestCodeGivesState), so no test counts as
        // running.
        BatteryTestManager.parseBattest("10");
        Global._ups_mode = 'L';// как frmMain.parseRawMode
        BatteryTestManager.onUPSModeChange('L');
        Ups_Service.ServiceAdapter.Reset();
    }

    public void Dispose()
    {
        sqliteHelper.removeAllFromSheduleTable();// оставшийся в расписании тест агент запустил бы в следующем прогоне
    }

    /// <summary>
    /// Returns the text only when the service side holds a Cmd; any other type or nothing read
    /// gives null, which the tests use to assert that nothing was sent.
    /// </summary>
    static string Sent()// команда, полученная службой
    {
        Ups_Service.ServiceAdapter.Commands type;
        string msg;
        return Ups_Service.ServiceAdapter.Read(out type, out msg) && type == Ups_Service.ServiceAdapter.Commands.Cmd ? msg : null;
    }

    static void Schedule(TTTItem.periods period, TTTItem.methods method, DateTime at)
    {
        // period_time is minutes since midnight (14:37 gives 877), and period_arg holds the day's
        // ticks, which a once item uses as its date; usertime 5 is what makes testUser send
        // "T05=".
        var item = new TTTItem { period = period, method = method, usertime = 5, period_time = at.Hour * 60 + at.Minute, period_arg = at.Date.Ticks };
        sqliteHelper.addToTestSheduleTable(item);
        BatteryTestManager.Reload();
    }

    [Fact]
    public void DueItemSendsItsTestOnceThroughTheService()
    {
        Schedule(TTTItem.periods.once, TTTItem.methods.testUser, DateTime.Now);
        BatteryTestManager.check(DateTime.Now);
        Assert.Equal("T05=", Sent());
        // The once item is gone from the table after it is sent.
        Assert.Empty(sqliteHelper.readTestSheduleTable());
    }

    [Fact]
    public void DailyItemIsDueAgainTomorrow()
    {
        DateTime at = DateTime.Now.AddMinutes(2);
        // Drops the seconds so at falls exactly on the stored minute. Being two minutes ahead
        // keeps today's run still ahead when Schedule reloads, instead of it moving to tomorrow as
        // in the daily rows of InitFindsNextTime.
        at = at.Date.AddMinutes(at.Hour * 60 + at.Minute);
        Schedule(TTTItem.periods.daily, TTTItem.methods.testLow, at);
        BatteryTestManager.check(at);
        Assert.Equal("TL=", Sent());
        // Clears the slot so that the next Sent sees only what the later checks send.
        Ups_Service.ServiceAdapter.Reset();
        BatteryTestManager.check(at.AddMinutes(5));
        Assert.Null(Sent());
        BatteryTestManager.check(at.AddDays(1));
        Assert.Equal("TL=", Sent());
    }

    [Theory]
    [InlineData('B', "")]
    [InlineData('T', "")]
    [InlineData('L', "2")]
    [InlineData('-', "")]// нет связи: setNoMode меняет только Global._ups_mode
    public void NoTestOnBatteryOrWhileOneRuns(char mode, string battest)
    {
        // 'B' and 'T' block by mode, and battest "2" blocks because it marks a test as running;
        // '-' changes only Global._ups_mode, with no onUPSModeChange call.
        Schedule(TTTItem.periods.once, TTTItem.methods.test10s, DateTime.Now);
        Global._ups_mode = mode;
        if (mode != '-') BatteryTestManager.onUPSModeChange(mode);
        BatteryTestManager.parseBattest(battest);
        BatteryTestManager.check(DateTime.Now);
        Assert.Null(Sent());
        Assert.NotEmpty(sqliteHelper.readTestSheduleTable());// тест остается в расписании
    }

    [Theory]
    [InlineData(TTTItem.periods.once, 0, "2020-01-01", "2025-01-15 11:00", "2020-01-01 10:30")]// прошедшее однократное - сразу
    [InlineData(TTTItem.periods.daily, 0, null, "2025-01-15 09:00", "2025-01-15 10:30")]
    [InlineData(TTTItem.periods.daily, 0, null, "2025-01-15 11:00", "2025-01-16 10:30")]
    [InlineData(TTTItem.periods.weekly, 1, null, "2025-01-15 09:00", "2025-01-20 10:30")]
    [InlineData(TTTItem.periods.weekly, 3, null, "2025-01-15 11:00", "2025-01-22 10:30")]
    [InlineData(TTTItem.periods.monthly, 31, null, "2025-02-10 09:00", "2025-02-28 10:30")]
    [InlineData(TTTItem.periods.monthly, 10, null, "2025-01-15 09:00", "2025-02-10 10:30")]
    public void InitFindsNextTime(TTTItem.periods period, long arg, string date, string now, string expected)
    {
        // period_time 630 is 10:30. For once the arg is the date's ticks, for weekly a day number
        // (1 from a Wednesday morning gives the next Monday, 3 after 10:30 gives the next week's
        // Wednesday), and for monthly a day of the month, with 31 clamped to February's last day.
        var item = new TTTItem { period = period, period_time = 630, period_arg = date == null ? arg : DateTime.Parse(date).Ticks };
        item.Init(DateTime.Parse(now));
        Assert.Equal(DateTime.Parse(expected), item.nextTime);
    }

    [Theory]
    [InlineData("1", true, "Тестирование батареи")]
    [InlineData("2", true, "Тестирование батареи (10 секунд)")]
    [InlineData("3", true, "Тестирование батареи (до разряда)")]
    [InlineData("4", true, "Тестирование батареи (заданное время)")]
    [InlineData("10", false, "Тест завершён успешно")]
    [InlineData("11", false, "Тест завершён с ошибкой")]
    [InlineData("12", false, "Нет батареи")]
    [InlineData("13", false, "Неисправность батареи")]
    [InlineData("20", false, "Тест отменён")]
    public void BattestCodeGivesState(string code, bool testing, string result)
    {
        // Codes 1 to 4 mark a test as running; codes 10 and up end it with the shown result.
        BatteryTestManager.parseBattest(code);
        Assert.Equal(testing, BatteryTestManager.isTesting);
        Assert.Equal(result, BatteryTestManager.lastResult);
    }

    [Fact]
    public void RefusedTestCommandIsLogged()
    {
        int count = sqliteHelper.getCountMessages();
        // The refused outlet command adds no row; only the refused T adds its warning, so the
        // count grows by exactly one.
        BatteryTestManager.cmdAnswer("SKON1", "(NAK");
        BatteryTestManager.cmdAnswer("T", "(NAK");
        Assert.Equal(count + 1, sqliteHelper.getCountMessages());
        Assert.Equal("WARNING:ИБП отклонил команду тестирования батареи", sqliteHelper.getMessages().Last().msg);
    }
}
