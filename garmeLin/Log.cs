/*
 * Appends one line per call, stamped with the time of day but not the date, to error.log in the
 * working directory or to the trace log on the C: drive. Each call opens the file, writes and
 * closes it.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace garmeLin
{
    class Log
    {
	 public static void logError(string msg)
        {
	    StreamWriter file = null;
            try
            {
                file = new StreamWriter("error.log", true);
                file.WriteLine(DateTime.Now.TimeOfDay.ToString() + " - " + msg);
            }
            catch
            {
            }
            finally
            {
                if (file != null) file.Close();
            }
        }

        public static void logError(string msg, bool showMessage)
        {
            logError(msg);
            if (showMessage)
                MessageBox.Show(msg, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void debugError(Exception ex, string msg)
        {
            debugInfo(msg + "\n" + ex.GetType().ToString() + "\n" + ex.Message + "\n" + ex.StackTrace);
        }

        public static void debugInfo(string msg)
        {
	    StreamWriter file = null;
            // This is an absolute path, unlike the relative error log.
            try
            {
                file = new StreamWriter(@"C:\trace.log", true);
                file.WriteLine(DateTime.Now.TimeOfDay.ToString() + " - " + msg);
            }
            catch
            {
            }
            finally
            {
                if (file != null) file.Close();
            }
        }
    }
}
