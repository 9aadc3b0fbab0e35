/*
 * Wraps one shared SQLite connection to data.db in the application folder and offers static
 * helpers for three tables: messages, config and testshedule. Connect must run first, because
 * every other method builds its commands on the connection it opens. Message rows carry an isview
 * flag (1 after marking by name, 2 after cleanCount) that the counting queries filter on. Config
 * values are cached in a dictionary that is filled lazily on first use. updateConfig edits only
 * that cache, and saveConfig later writes the changed entries back, so the two must be called in
 * that order. Query failures are logged and answered with empty or zero results instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SQLite;
using System.IO;
using System.Windows.Forms;

namespace garmeLin
{
    class sqliteHelper
    {
        /// <summary>
        /// The single connection used by every command; it stays null until Connect succeeds, so
        /// calling any other method first fails inside its try block and only logs an error.
        /// </summary>
        static SQLiteConnection cnn;

        /// <summary>
        /// Returns false without opening anything when data.db is missing, but any exception while
        /// opening ends the whole process with exit code 0 after logging. Pooling is turned off, so
        /// closing the connection would really close the file.
        /// </summary>
        public static bool Connect()
        {
            try
            {
                // The path is built by plain concatenation with a backslash, so Global._appPath is
                // expected to have no trailing separator.
                string path =  Global._appPath + "\\" + "data.db";
                if (!File.Exists(path))
                {
                    Log.logError("sqliteHelper.Connect - Файл базы данных отсутствует");
                    return false;
                }
                cnn = new SQLiteConnection();
                cnn.ConnectionString = "Data Source=" + path + ";Pooling=False;Read Only=False;";
                cnn.Open();
                return true;
            }
            catch (Exception ex)
            {
                Log.logError("sqliteHelper.Connect - " + ex.Message);
                Log.debugInfo("sqliteHelper.Connect - " + ex.ToString());
                Environment.Exit(0);
                return false;
            }
        }

        /// <summary>
        /// Возвращает список сообщений для отображения в окне сообщений
        /// </summary>
        public static List<appMessage> getMessages()
        {
            // Reads every row ordered by id; a query failure is logged and whatever was collected
            // up to that point is returned.
            List<appMessage> items = new List<appMessage>();
            appMessage item = new appMessage();
            try
            {
                using (SQLiteCommand cmd = cnn.CreateCommand())
                {
                    cmd.CommandText = "SELECT id, msg, pub_date FROM messages ORDER BY id ASC;";
                    cmd.Prepare();
                    using (SQLiteDataReader r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            // Column order follows the SELECT: 0 is id, 1 is msg, 2 is pub_date,
                            // which is read as a 64-bit value because it holds a FileTime tick
                            // count.
                            item.id = r.GetInt32(0);
                            item.msg = r.GetString(1);
                            item.pubDate = r.GetInt64(2);
                            items.Add(item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.debugInfo("sqliteHelper.getMessages - " + ex.ToString());
                Log.logError("Ошибка чтения данных: " + ex.Message);
            }
            return items;
        }

        /// <summary>
        /// Возвращает минимальный unixTime,
        /// необходим для подсчета количества дней последних сообщений
        /// </summary>
        public static long getMinDate()
        {
            // Stays 0 when the query fails or returns no row. It is the smallest pub_date among
            // rows whose isview is 0, that is rows not yet marked by updateIsviewMessagesByName or
            // cleanCount.
            long result = 0;
            try
            {
                using (SQLiteCommand cmd = cnn.CreateCommand())
                {
                    cmd.CommandText = "SELECT MIN(pub_date) FROM messages WHERE isview=0;";
                    cmd.Prepare();
                    using (SQLiteDataReader r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            result = r.GetInt64(0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.debugInfo("sqliteHelper.getMinDate - " + ex.ToString());
                Log.logError("Ошибка чтения данных: " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Возвращает количество сообщений
        /// </summary>
        public static int getCountMessages()
        {
            // COUNT(pub_date) counts only rows whose pub_date is not NULL, and the aggregate
            // always yields one row, so Read succeeds even on an empty table and gives 0.
            int result = 0;
            try
            {
                using (SQLiteCommand cmd = cnn.CreateCommand())
                {
                    cmd.CommandText = "SELECT COUNT(pub_date) FROM messages;";
                    cmd.Prepare();
                    using (SQLiteDataReader r = cmd.ExecuteReader())
                    {
                        if (r.Read())
                        {
                            result = r.GetInt32(0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.debugInfo("sqliteHelper.getCountMessages - " + ex.ToString());
                Log.logError("Ошибка чтения данных: " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Возвращает количество сообщений по имени,
        /// для выбранного результата счетчика запросов
        /// </summary>
        public static int getCountMessagesByName(string msg)
        {
            // Counts exact matches on msg with isview below 2, so rows already marked as viewed
            // (1) still count, while rows hidden by cleanCount (2) do not. A null argument is sent
            // as an empty string.
            int result = 0;
            try
            {
                using (SQLiteCommand cmd = cnn.CreateCommand())
                {
                    cmd.CommandText = "SELECT COUNT(pub_date) FROM messages WHERE msg=@msg AND isview<2;";
                    cmd.Parameters.AddWithValue("@msg", msg ?? "");
                    cmd.Prepare();
                    using (SQLiteDataReader r = cmd.ExecuteReader())
                    {
                        if (r.Read())
                        {
                            result = r.GetInt32(0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.debugInfo("sqliteHelper.getCountMessagesByName - " + ex.ToString());
                Log.logError("Ошибка чтения данных: " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Подсчитывает количество сообщений, которые начинаются с определенного
        /// названия
        /// </summary>
        public static int getCountMessagesByNameStarts(string msg)
        {
            // The pattern puts a wildcard on both sides, so it matches msg containing the value
            // anywhere, not only at its start. For example, "net" matches "internet". An empty or
            // null argument matches every non-null msg. LIKE in SQLite is case-insensitive for
            // ASCII letters.
            int result = 0;
            try
            {
                using (SQLiteCommand cmd = cnn.CreateCommand())
                {
                    cmd.CommandText = "SELECT COUNT(pub_date) FROM messages WHERE msg LIKE '%' || @msg || '%' AND isview<2;";
                    cmd.Parameters.AddWithValue("@msg", msg ?? "");
                    cmd.Prepare();
                    using (SQLiteDataReader r = cmd.ExecuteReader())
                    {
                        if (r.Read())
                        {
                            result = r.GetInt32(0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.debugInfo("sqliteHelper.getCountMessagesByName - " + ex.ToString());
                Log.logError("Ошибка чтения данных: " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Возвращает количество сообщений по имени,
        /// за последний месяц, для вывода заголовка
        /// окна сообщений
        /// </summary>
        public static int getCountMessagesByNameForMonth(string msg)
        {
            // Counts only rows with isview 0 whose pub_date is newer than 30 days before now.
            int result = 0;
            // pub_date is written by addMessage as DateTime.Now.ToFileTime(), which counts
            // 100-nanosecond ticks. 30 days × 86400 s × 10,000,000 ticks per second gives
            // 25,920,000,000,000, so monthAgo is the FileTime of the same moment 30 days earlier.
            long monthAgo = DateTime.Now.ToFileTime()-25920000000000;
            try
            {
                using (SQLiteCommand cmd = cnn.CreateCommand())
                {
                    // monthAgo is a long produced here, not user input, so it is concatenated into
                    // the text; msg still goes through a parameter.
                    cmd.CommandText = "SELECT COUNT(pub_date) FROM messages WHERE msg=@msg AND pub_date>" + monthAgo.ToString() + " AND isview=0;";
                    cmd.Parameters.AddWithValue("@msg", msg ?? "");
                    cmd.Prepare();
                    using (SQLiteDataReader r = cmd.ExecuteReader())
                    {
                        if (r.Read())
                        {
                            result = r.GetInt32(0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.debugInfo("sqliteHelper.getCountMessagesByName - " + ex.ToString());
                Log.logError("Ошибка чтения данных: " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Добавляет запись в базу
        /// </summary>
        public static void addMessage(string _msg)
        {
            // Inserts one row stamped with the current local time as a FileTime tick count, which
            // the month window in getCountMessagesByNameForMonth compares against. isview is not
            // set here, so its value comes from the table's column default.
            try
            {
                using (SQLiteCommand cmd = cnn.CreateCommand())
                {
                    // The two positional ? markers are bound in the order the parameters are added
                    // to the collection, so msgPar must be added before pub_datePar.
                    cmd.CommandText = "INSERT INTO messages (msg, pub_date) VALUES(?, ?)";
                    System.Data.Common.DbParameter msgPar = cmd.CreateParameter();
                    System.Data.Common.DbParameter pub_datePar = cmd.CreateParameter();
                    cmd.Parameters.Add(msgPar);
                    cmd.Parameters.Add(pub_datePar);
                    msgPar.ResetDbType();
                    pub_datePar.ResetDbType();
                    msgPar.Value = _msg;
                    pub_datePar.Value = DateTime.Now.ToFileTime();
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Log.debugInfo("sqliteHelper.addMessage - " + ex.ToString());
                Log.logError("Ошибка добавления данных: " + ex.Message);
            }
        }

        /// <summary>
        /// Устанавливает признак просмотра записей
        /// </summary>
        public static void updateIsviewMessagesByName(string msg)
        {
            // Sets isview to 1 for every row with this exact msg, including rows already at 2 from
            // cleanCount. Those rows then count again in getCountMessagesByName, which counts
            // isview below 2.
            try
            {
                using (SQLiteCommand cmd = cnn.CreateCommand())
                {
                    cmd.CommandText = "UPDATE messages SET isview=1 WHERE msg=@msg;";
                    cmd.Parameters.AddWithValue("@msg", msg ?? "");
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Log.debugInfo("sqliteHelper.updateIsviewMessagesByName - " + ex.ToString());
                Log.logError("Ошибка чтения данных: " + ex.Message);
            }
        }

        /// <summary>
        /// Устанавливает признак просмотра всех записей
        /// необходимо для того, что бы не загромождать
        /// счетчик запросов старыми запросами
        /// </summary>
        public static void cleanCount()
        {
            // Marks every row with a positive id as isview 2, which removes them from all the
            // counting queries above without deleting them.
            try
            {
                using (SQLiteCommand cmd = cnn.CreateCommand())
                {
                    cmd.CommandText = "UPDATE messages SET isview=2 WHERE id>0;";
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Log.debugInfo("sqliteHelper.claenCount - " + ex.ToString());
                Log.logError("Ошибка чтения данных: " + ex.Message);
            }
        }

        
        /// <summary>
        /// Очистка таблицы
        /// </summary>
        public static void cleanTable(string _table)
        {
            // Deletes every row whose id is above 0 from the named table, so that table must have
            // an id column. The name is wrapped in double quotes with embedded quotes doubled, so
            // it is treated as one SQLite identifier.
            try
            {
                using (SQLiteCommand cmd = cnn.CreateCommand())
                {
                    cmd.CommandText = "DELETE FROM \"" + _table.Replace("\"", "\"\"") + "\" WHERE id>0;";
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Log.debugInfo("sqliteHelper.cleanTable - " + ex.ToString());
                Log.logError("Ошибка добавления данных: " + ex.Message);
            }
        }

        #region CONFIG

        // признак того, что таблица с настройками
        // загружена из базы данных
        static bool isConfigLoaded = false;

        // класс, описывающий настройку
        private class Setting
        {
            /// <summary>
            /// value is the cached text. isLoaded tells saveConfig whether a row already exists
            /// (UPDATE) or must be inserted (INSERT). isChanged marks entries saveConfig must
            /// write.
            /// </summary>
            public string value;
            public bool isLoaded;
            public bool isChanged;
        }

        // коллекция настроек
        static Dictionary<string, Setting> settings = new Dictionary<string, Setting>();


        /// <summary>
        /// Возвращает значения конфигурационной опции,
        /// по имени параметра
        /// </summary>
        public static string getConfig(string parameter)
        {
            // если таблица конфигурации еще не 
            // загружена, выполнить загрузку конфигурации
            if(!isConfigLoaded) _LoadConfig();
            // Unknown parameters return an empty string, so callers cannot tell a missing setting
            // from one stored as empty.
            if (settings.ContainsKey(parameter))
            {
                return (settings[parameter]).value;
            }
            else
            {
                return "";
            }
        }

        
        /// <summary>
        /// Загрузка конфигурации в коллекцию settings
        /// </summary>
        static void _LoadConfig()
        {
            // On failure the flag is still set below, so the load is not retried and getConfig
            // returns only what was read before the error.
            try
            {
                using (SQLiteCommand cmd = cnn.CreateCommand())
                {
                    // выберем конфигурацию
                    cmd.CommandText = "SELECT `parameter`,`value` FROM `config`;";
                    cmd.Prepare();
                    using (SQLiteDataReader r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            string parameter = r.GetString(0);
                            // If the config table holds the same parameter twice, the first row
                            // read wins and later ones are skipped; entries already added by
                            // updateConfig are also kept as they are.
                            if (!settings.ContainsKey(parameter))
                            {
                                Setting st = new Setting();
                                st.value = r.GetString(1);
                                st.isLoaded = true;
                                settings.Add(parameter, st);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.debugInfo("sqliteHelper._LoadConfig - " + ex.ToString());
                Log.logError("Ошибка чтения конфигурации: " + ex.Message);
            }
            isConfigLoaded = true;
        }

        /// <summary>
        /// Вносит изменение в конфигурацию,
        /// только, если таковая уже есть
        /// </summary>
        public static void setConfig(string parameter, string value)
        {
            // Writes straight to the table and does nothing when no row with this parameter
            // exists. The in-memory settings are not touched, so after the cache is loaded,
            // getConfig keeps returning the old value.
            try
            {
                using (SQLiteCommand cmd = cnn.CreateCommand())
                {
                    cmd.CommandText = "UPDATE config SET value=@value WHERE parameter=@parameter;";
                    cmd.Parameters.AddWithValue("@value", value ?? "");
                    cmd.Parameters.AddWithValue("@parameter", parameter ?? "");
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Log.debugInfo("sqliteHelper.setConfig - " + ex.ToString());
                Log.logError("Ошибка изменения конфигурации: " + ex.Message);
            }
        }



        /// <summary>
        /// Обновляет конфигацию
        /// вносит изменения только в память
        /// для дальнейшей установки в базе
        /// следует выполнить saveConfig()
        /// </summary>
        public static void updateConfig(string parameter, string value)
        {
            // сначала загрузить конфигурацию, чтобы параметр,
            // уже сохраненный в базе, обновился, а не добавился повторно
            if(!isConfigLoaded) _LoadConfig();
            // если такого параметра еще нету в памяти,
            // значит это новый параметр нужно его добавить
            // тут же
            if (!settings.ContainsKey(parameter))
            {
                // A new entry has isLoaded false, so saveConfig inserts it instead of updating.
                Setting st = new Setting();
                st.isChanged = true;
                st.value = value;
                settings.Add(parameter, st);
                return;
            }
            Setting set = settings[parameter];

            // A plain string comparison; an unchanged value leaves isChanged as it was, so no
            // extra write is queued.
            if (set.value == value)
            {
                // попытка изменить конфигурацию на тожденственное значение
                // не выполнять
                return;
            }

            set.value = value;
            set.isChanged = true; 

        }
        
        /// <summary>
        /// Сохраняет конфигурацию в базе
        /// </summary>
        public static void saveConfig()
        {
            // Each entry marked changed is written with its own command. An exception stops the
            // loop, so entries after the failing one are not saved during that call.
            try
            {
                foreach(KeyValuePair<string, Setting> kv in settings)
                {
                    // если значение менялось, отсохранить его
                    if (kv.Value.isChanged)
                    {
                        using (SQLiteCommand cmd = cnn.CreateCommand())
                        { 
                            // какой вариант выполнения запроса
                            if (kv.Value.isLoaded)
                            {
                                cmd.CommandText = "UPDATE config SET value=@value WHERE parameter=@parameter;";
                            }
                            else
                            {
                                cmd.CommandText = "INSERT INTO config(parameter,`value`)VALUES(@parameter,@value);";
                            }
                            cmd.Parameters.AddWithValue("@parameter", kv.Key);
                            cmd.Parameters.AddWithValue("@value", kv.Value.value ?? "");
                                // выполнили
                            cmd.ExecuteNonQuery();
                            // After the first save, the entry counts as stored, so a later save
                            // uses UPDATE instead of inserting a duplicate. isChanged is left set,
                            // so every later saveConfig writes the entry again.
                            kv.Value.isLoaded = true;
                        }
                    }
                }
               
            }
            catch (Exception ex)
            {
                Log.debugInfo("sqliteHelper.saveConfig - " + ex.ToString());
                Log.logError("Ошибка сохранения конфигурации: " + ex.Message);
            }
        }

        #endregion


    #region TESTSHEDULE

        /// <summary>
        /// Создает таблицу расписания тестирования, 
        /// если таковой нету
        /// </summary>
        public static void createTestSheduleTable()
        {
            // Looks the table up in sqlite_master first and returns early if it exists, so
            // repeated calls leave existing rows untouched.
            try
            {
                using (SQLiteCommand cmd = cnn.CreateCommand())
                {
                    cmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name='testshedule';";
                    cmd.Prepare();
                    using (SQLiteDataReader r = cmd.ExecuteReader())
                    {
                        if (r.Read())
                        {
                            return;
                        }
                    }
                }
                
                using (SQLiteCommand cmd = cnn.CreateCommand())
                {
                    // id is AUTOINCREMENT, so SQLite does not reuse ids of deleted rows. The
                    // periodarg2 column is created but not read or written by the methods below.
                    cmd.CommandText = "CREATE TABLE testshedule(id INTEGER PRIMARY KEY AUTOINCREMENT,period INTEGER,method INTEGER,usertime INTEGER,periodtime INTEGER,periodarg1 INTEGER,periodarg2 INTEGER);";
                    cmd.ExecuteNonQuery();
                }

            }
            catch (Exception ex)
            {
                Log.debugInfo("sqliteHelper.createTestSheduleTable - " + ex.ToString());
                Log.logError("Ошибка создания таблицы расписания тестирования: " + ex.Message);
            }
        }



        /// <summary>
        /// Читает таблицу расписания тестирования
        /// </summary>
        public static List<TTTItem> readTestSheduleTable()
        {
            // Rows are turned into TTTItem objects with the stored integers cast back to the
            // periods and methods enums. Init is called only after every field is set.
            List<TTTItem> items = new List<TTTItem>();
            try
            {
                using (SQLiteCommand cmd = cnn.CreateCommand())
                {
                    cmd.CommandText = "SELECT id,period,method,usertime,periodtime,periodarg1 FROM testshedule;";
                    cmd.Prepare();
                    using (SQLiteDataReader r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            TTTItem item = new TTTItem();
                            item.dbid = r.GetInt32(0);
                            item.period = (TTTItem.periods)r.GetInt32(1);
                            item.method = (TTTItem.methods)r.GetInt32(2);
                            item.usertime = r.GetInt32(3);
                            item.period_time = r.GetInt32(4);
                            item.period_arg = r.GetInt64(5);
                            item.Init();
                            items.Add(item);
                        }
                    }
                }

                // Both the normal path and the error path return the list, so a failure part way
                // through yields only the items read before it.
                return items;
            }
            catch (Exception ex)
            {
                Log.debugInfo("sqliteHelper.readTestSheduleTable - " + ex.ToString());
                Log.logError("Ошибка чтения таблицы расписания тестирования: " + ex.Message);
                return items;
            }
        }

        /// <summary>
        /// Добавить объект в базу данных
        /// </summary>
        public static void addToTestSheduleTable(TTTItem item)
        {
            // если такой объект уже есть, записать ошибку в журнал
            if (item.dbid >=0 ) Log.logError("addToTestSheduleTable: этот объект уже есть в базе данных");
            // An item that already has a database id is logged as an error, but execution
            // continues and it is inserted again as a new row.
            try
            {
                using (SQLiteCommand cmd = cnn.CreateCommand())
                {
                    // All values are numbers and enum casts to int, so they are formatted straight
                    // into the statement text.
                    cmd.CommandText = String.Format("INSERT INTO testshedule(period,method,usertime,periodtime,periodarg1) VALUES({0},{1},{2},{3},{4});", (int)item.period, (int)item.method, item.usertime, item.period_time, item.period_arg);
                    cmd.ExecuteNonQuery();
                }

                using (SQLiteCommand cmd = cnn.CreateCommand())
                {
                    // The new row's id is taken as the largest id in the table right after the
                    // insert. This gives the new id only while nothing else inserts in between.
                    cmd.CommandText = "SELECT max(id) FROM testshedule;";
                    object res = cmd.ExecuteScalar();
                    if (res != null)
                    {
                        item.dbid = Convert.ToInt32(res);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.debugInfo("sqliteHelper.addToTestSheduleTable - " + ex.ToString());
                Log.logError("Ошибка добавления в таблицу расписания тестирования: " + ex.Message);
            }
        }

        /// <summary>
        /// Удалить объект из базы данных
        /// </summary>
        public static void removeFromTestSheduleTable(TTTItem item)
        {
            // A negative dbid means the item was never stored or its insert did not assign an id,
            // so there is no row to delete.
            if (item.dbid < 0) // такого объекта на самом деле в базе нет
            {
                return;
            }

            try
            {
                using (SQLiteCommand cmd = cnn.CreateCommand())
                {
                    // Deletes by the id assigned in addToTestSheduleTable or read in
                    // readTestSheduleTable.
                    cmd.CommandText = String.Format("DELETE FROM testshedule WHERE id={0};", item.dbid);
                    cmd.ExecuteNonQuery();
                }

            }
            catch (Exception ex)
            {
                Log.debugInfo("sqliteHelper.removeFromTestSheduleTable - " + ex.ToString());
                Log.logError("Ошибка удаления из таблицы расписания тестирования: " + ex.Message);
            }

        }

        /// <summary>
        /// Deletes every row of testshedule but keeps the table itself; because of AUTOINCREMENT,
        /// later inserts still continue from the highest id used before.
        /// </summary>
        public static void removeAllFromSheduleTable()
        {


            try
            {
                using (SQLiteCommand cmd = cnn.CreateCommand())
                {
                    cmd.CommandText = String.Format("Delete From testshedule");
                    cmd.ExecuteNonQuery();
                }

            }
            catch (Exception ex)
            {
                Log.debugInfo("SqliteHelper.removeAllFromSheduleTable - " + ex.ToString());

                Log.logError("Deleting error from Time Testing Table: " + ex.Message);

            }

        }

        #endregion



    }
}
