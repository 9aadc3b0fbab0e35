/*
 * Runs scheduled battery tests. A 5-second timer checks the schedule read through sqliteHelper
 * and, when an entry is due, sends its command through ServiceAdapter. A one-off entry is then
 * deleted and a repeating one is re-initialised. isTesting is updated from UPS mode changes,
 * command answers and service status codes, and no new test starts while it is true. Reload and
 * check use the same lock, so the timer never sees a list that is being replaced.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace garmeLin
{
    /// <summary>
    /// Тестирование батареи по расписанию и состояние последнего теста
    /// </summary>
    public static class BatteryTestManager
    {
        public static bool isTesting;
        public static string lastResult = "";

        static char _mode = '-';
        static List<TTTItem> items = new List<TTTItem>();
        static object locker = new object();
        static Timer timer = null;

        public static void Init()
        {
            sqliteHelper.createTestSheduleTable();
            Reload();
            // The first tick comes 5 s after Init and then every 5 s; calling Init again keeps the
            // existing timer.
            if (timer == null) timer = new Timer(onTimer, null, 5000, 5000);
        }

        public static void Stop()
        {
            if (timer != null) timer.Dispose();
            timer = null;
        }

        public static void Reload()//перечитать расписание из базы
        {
            List<TTTItem> list = sqliteHelper.readTestSheduleTable();
            // The table is read outside the lock; only the swap of the reference is locked, which
            // keeps database time out of the critical section.
            lock (locker) items = list;
        }

        static void onTimer(object state)
        {
            try
            {
                check(DateTime.Now);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, because an unhandled exception on a
                // timer thread-pool thread would end the process.
                Log.debugError(ex, "BatteryTestManager.check");
            }
        }

        /// <summary>
        /// Запускает тест, время которого подошло,
        /// только при связи с ИБП и работе от сети (режим L) и если тест не идет
        /// </summary>
        public static void check(DateTime now)
        {
            lock (locker)
            {
                if (Global._ups_mode != 'L' || isTesting) return;//без связи setNoMode ставит '-'
                foreach (TTTItem item in items)
                {
                    // An item is due once nextTime is not later than now, so a missed time fires
                    // on the next tick.
                    if (item.nextTime > now) continue;
                    ServiceAdapter.sendCommand(item.getCommand() + "=");
                    if (item.period == TTTItem.periods.once)
                    {
                        sqliteHelper.removeFromTestSheduleTable(item);
                        // Removing an item inside the foreach works only because the method
                        // returns right after; continuing the loop would throw.
                        items.Remove(item);
                    }
                    else
                        item.Init(now.AddMinutes(1));
                    return;//по одному тесту за раз
                }
            }
        }

        public static void onUPSModeChange(char mode)
        {
            // Entering 'T' sets isTesting and leaving 'T' clears it; other changes keep it.
            // Example: L to T gives true, T to L gives false, L to B leaves it unchanged.
            if (mode == 'T')
                isTesting = true;
            else if (_mode == 'T')
                isTesting = false;//ИБП вышел из режима тестирования
            _mode = mode;
        }

        /// <summary>
        /// Ответ ИБП на команду (T, TL, T<nn>, CT)
        /// </summary>
        public static void cmdAnswer(string command, string answer)
        {
            if (command != "CT" && !command.StartsWith("T"))
                return;
            if (answer == "(NAK")
            {
                lastResult = "Команда отклонена ИБП";
                sqliteHelper.addMessage(command == "CT" ? "WARNING:ИБП отклонил команду отмены тестирования батареи" : "WARNING:ИБП отклонил команду тестирования батареи");
            }
            else if (answer == "(ACK" && command != "CT")
                isTesting = true;//тест принят, следующий не отправлять
        }

        /// <summary>
        /// Код состояния теста от службы (CommandProccessor.test_result)
        /// </summary>
        public static void parseBattest(string code)
        {
            int n;
            // A code that does not parse becomes 0 and, like any code not listed, leaves both
            // fields unchanged.
            Int32.TryParse(code, out n);
            switch (n)
            {
                case 1: lastResult = "Тестирование батареи"; break;
                case 2: lastResult = "Тестирование батареи (10 секунд)"; break;
                case 3: lastResult = "Тестирование батареи (до разряда)"; break;
                case 4: lastResult = "Тестирование батареи (заданное время)"; break;
                case 10: lastResult = "Тест завершён успешно"; break;
                case 11: lastResult = "Тест завершён с ошибкой"; break;
                case 12: lastResult = "Нет батареи"; break;
                case 13: lastResult = "Неисправность батареи"; break;
                case 20: lastResult = "Тест отменён"; break;
                default: return;
            }
            // Codes 1 to 4 mean a test is running, and 10 and above mean it has ended: code 3 sets
            // isTesting to true, code 11 sets it to false.
            isTesting = n < 10;
        }
    }
}
