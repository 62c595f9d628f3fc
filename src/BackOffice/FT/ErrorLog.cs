/*
 * Appends timestamped, pipe-separated lines (time | page | method | text) to Logs/ErrorLog.log
 * under the application's base folder; LogWriter only forwards to ErrorLog.
 */
using System;
using System.IO;

namespace FT
{
    public static class ErrorLog
    {
        private static readonly object fileLock = new object();

        /// <summary>Appends a dated line to Logs/ErrorLog.log in the site's folder.</summary>
        public static void WriteLog(string page, string method, string text)
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
            // The lock serialises appends from threads in this process so lines don't interleave;
            // creating a folder that already exists does nothing.
            lock (fileLock)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, "ErrorLog.log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " | " + page + " | " + method + " | " + text + Environment.NewLine);
            }
        }
    }

    public static class LogWriter
    {
        public static void WriteLog(string page, string method, string text)
        {
            ErrorLog.WriteLog(page, method, text);
        }
    }
}
