/*
 * One battery-test schedule entry: how often it repeats, which test it runs, at what minute of the
 * day, and the computed next run time. Init turns period, period_arg and period_time into
 * nextTime; getCommand turns method and usertime into a short command string; ToString builds the
 * Russian description shown to the user. nextTime changes only when Init is called, so it stays
 * unchanged after the fields are edited until Init runs again.
 */
using System;

namespace garmeLin
{
    /// <summary>
    /// Запись расписания тестирования батареи (таблица testshedule)
    /// </summary>
    public class TTTItem
    {
        public enum periods { once, daily, weekly, monthly }
        public enum methods { test10s, testLow, testUser }

        /// <summary>
        /// The index follows DayOfWeek numbering, with 0 = Sunday, which is how weekly entries
        /// store period_arg.
        /// </summary>
        static string[] dayNames = { "воскресенье", "понедельник", "вторник", "среда", "четверг", "пятница", "суббота" };

        public int dbid = -1;//-1 пока не сохранен в базе
        public periods period;
        public methods method;
        public int usertime;//минут для testUser
        public int period_time;//время суток в минутах
        public long period_arg;//once: Ticks даты, weekly: день недели, monthly: число месяца
        public DateTime nextTime;

        public void Init()
        {
            Init(DateTime.Now);
        }

        /// <summary>
        /// Вычисляет ближайшее время тестирования не раньше now
        /// (однократное в прошлом остается в прошлом - выполнить сразу)
        /// </summary>
        public void Init(DateTime now)
        {
            // The comparison is strict, so a time exactly equal to now counts as not yet passed.
            // Daily example: period_time 90 (01:30) with now at 10:00 has already passed today, so
            // the result is 01:30 tomorrow.
            DateTime day = now.Date;
            switch (period)
            {
                case periods.once:
                    day = new DateTime(period_arg).Date;
                    break;
                case periods.daily:
                    if (day.AddMinutes(period_time) < now) day = day.AddDays(1);
                    break;
                case periods.weekly:
                    // Example: period_arg 1 (Monday) and now Thursday (4) give (1 - 4 + 7) % 7 = 3
                    // days ahead; on the same weekday with the time already passed, the date moves
                    // a week on.
                    day = day.AddDays(((int)period_arg - (int)now.DayOfWeek + 7) % 7);
                    if (day.AddMinutes(period_time) < now) day = day.AddDays(7);
                    break;
                case periods.monthly:
                    // period_arg 31 in a 28-day February gives the 28th; if that time has passed,
                    // March is clamped separately and gives the 31st.
                    DateTime month = new DateTime(now.Year, now.Month, 1);
                    day = monthDay(month);
                    if (day.AddMinutes(period_time) < now) day = monthDay(month.AddMonths(1));
                    break;
            }
            nextTime = day.AddMinutes(period_time);
        }

        DateTime monthDay(DateTime month)//число месяца, не дальше последнего дня
        {
            return month.AddDays(Math.Min((int)period_arg, DateTime.DaysInMonth(month.Year, month.Month)) - 1);
        }

        public string getCommand()
        {
            switch (method)
            {
                case methods.testLow: return "TL";
                // "00" pads to at least two digits: usertime 5 gives "T05", and 120 gives "T120".
                case methods.testUser: return "T" + usertime.ToString("00");
                default: return "T";
            }
        }

        public override string ToString()
        {
            // period_time 545 is formatted as "09:05".
            string time = String.Format("{0:00}:{1:00}", period_time / 60, period_time % 60);
            string when;
            switch (period)
            {
                case periods.once: when = String.Format("Однократно {0:dd.MM.yyyy} в {1}", new DateTime(period_arg), time); break;
                case periods.daily: when = "Ежедневно в " + time; break;
                case periods.weekly: when = String.Format("Еженедельно, {0}, в {1}", dayNames[(int)period_arg % 7], time); break;
                default: when = String.Format("Ежемесячно, {0} числа, в {1}", period_arg, time); break;
            }
            switch (method)
            {
                case methods.testLow: return when + ", тест до разряда батареи";
                case methods.testUser: return when + String.Format(", тест {0} мин.", usertime);
                default: return when + ", тест 10 секунд";
            }
        }
    }
}
