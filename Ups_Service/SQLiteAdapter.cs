/*
 * Stores event messages in a SQLite file named data.db in the application's base directory. Each
 * public method calls Init first if the shared static fields are not yet set, then opens and
 * disposes its own connection for that call. Exceptions are caught and passed to Log.logError
 * rather than thrown, so callers get only TryConnect's boolean result or nothing. initTable counts
 * the rows in the messages table and, if there are none, writes a marker row through InsertEvent.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;

namespace Ups_Service
{
    class SQLiteAdapter
    {
        private static Boolean isInit;
        private static String dbFilename, connString;

        /// <summary>
        /// Builds the connection string from the base directory; with pooling off, each Open below
        /// opens the file anew.
        /// </summary>
        public static void Init()
        {
            dbFilename = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.db");
            connString = "Data Source=" + dbFilename + ";Pooling=False;Read Only=False;";
            isInit = true;
        }

        /// <summary>
        /// Returns true only if a connection can be opened and closed; any exception is logged and
        /// yields false.
        /// </summary>
        public static Boolean TryConnect()
        {
            try
            {
                if (!isInit)
                {
                    Init();
                }

                using (SQLiteConnection conn = new SQLiteConnection())
                {
                    conn.ConnectionString = connString;

                    conn.Open();
                    conn.Close();
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.logError(ex, "TryConnect");
                return false;
            }
        }

        public static void InsertEvent(String ev)
        {
            try
            {
                if (!isInit)
                {
                    Init();
                }

                using (SQLiteConnection conn = new SQLiteConnection())
                {
                    conn.ConnectionString = connString;
                    conn.Open();

                    using (DbCommand cmd = conn.CreateCommand())
                    {
                        // The two positional parameters bind in the order they are added: the
                        // message text first, then the timestamp.
                        cmd.CommandText = "INSERT INTO messages (msg, pub_date) VALUES(?, ?);";

                        DbParameter parameterBody = cmd.CreateParameter();
                        parameterBody.ResetDbType();
                        parameterBody.Value = ev;
                        cmd.Parameters.Add(parameterBody);

                        DbParameter parameterDate = cmd.CreateParameter();
                        parameterDate.ResetDbType();
                        // ToFileTime converts local time to a long count of 100-nanosecond ticks
                        // since 1601 UTC.
                        parameterDate.Value = DateTime.Now.ToFileTime();
                        cmd.Parameters.Add(parameterDate);

                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.logError(ex, "InsertEvent");
            }
            
        }

        public static void initTable()
        {
            try
            {
                if (!isInit)
                {
                    Init();
                }

                // Starts nonzero so that if the query yields no row, no marker row is inserted.
                int count = 999;
                using (SQLiteConnection conn = new SQLiteConnection())
                {
                    conn.ConnectionString = connString;
                    conn.Open();

                    using (DbCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "SELECT count(*) FROM messages;";
                        cmd.Prepare();
                        using (DbDataReader rdr = cmd.ExecuteReader())
                        {
                            if (rdr.Read())
                            {
                                count = rdr.GetInt32(0);
                            }
                        }
                    }
                }

                // A missing messages table makes the query throw, and that error is only logged,
                // so no row is added in that case.
                if (count == 0)
                {
                    InsertEvent("MSG:Журнал событий очищен");
                } 
             
            }
            catch (Exception ex)
            {
                Log.logError(ex, "initTable");
            }
        }   
    }
}
