/*
 * Appends time-stamped lines to a log file next to the executable, under one shared lock, and
 * ignores any failure to write. The exception overload builds a single entry from the message, the
 * exception type, its message and its stack trace, then hands it to the string overload.
 */
using System;
using System.IO;


namespace Ups_Service
{
    class Log
    {
        public static int LogLevel = 0;

        static object locker1 = new object();
        public static void logError(string msg)
        {
            try
            {
                string logFile = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ups_service.log");

                lock (locker1)
                {
                    // The file is opened in append mode and disposed after each line, so nothing
                    // stays buffered between calls.
                    using (StreamWriter sw = new StreamWriter(logFile, true))
                    {
                        sw.WriteLine(DateTime.Now.TimeOfDay.ToString() + " - " + msg);
                    }
                }
            }
            catch
            {
            }
        }

        public static void logError(Exception ex, string msg)
        {
            string s;
            if (ex == null)
                s = msg + "\nnull";
            else
                s = msg + "\n" + ex.GetType().ToString() + "\n" + ex.Message + "\n" + ex.StackTrace;

            logError(s);
        }
    }
}
