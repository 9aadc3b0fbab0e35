/*
 * Appends one line per call, stamped with the time of day but not the date, to error.log in the
 * working directory or to the trace log on the C: drive. Each call opens the file, writes and
 * closes it.
 */
using System;
using System.IO;

namespace Ups_Service
{
    class errorHelper
    {
	 public static void logError(string msg)
        {
	    StreamWriter m_file;
            // The constructor runs outside the try, so a failure to open the file reaches the
            // caller, while write failures are silently ignored.
            m_file = new StreamWriter("error.log", true);

            try
            {
                m_file.WriteLine((((DateTime.Now.TimeOfDay.ToString()) + (" - " + msg))));
            }
            catch
            {
            }
            finally
            {
                m_file.Close();
            }
        }

        public static void debugInfo(string msg)
        {
	    StreamWriter m_file;
            // This is an absolute path, unlike the relative error log.
            m_file = new StreamWriter(@"C:\trace.log", true);

            try
            {
                m_file.WriteLine((((DateTime.Now.TimeOfDay.ToString()) + (" - " + msg))));
            }
            catch
            {
            }
            finally
            {
                m_file.Close();
            }
        }
    }
}
