/*
 * Appends timestamped messages, with an optional exception's message and stack trace, to error.log
 * and never lets a write failure escape to the caller.
 */
using System;
using System.IO;

namespace seltalor.MyClass
{
    public class Logger
    {
        private static readonly string logFilePath = "error.log";

        public static void Log(string message, Exception ex = null)
        {
            try
            {
                string logMessage = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {message}";

                if (ex != null)
                {
                    logMessage += Environment.NewLine
                                 + "Exception: " + ex.Message + Environment.NewLine
                                 + "StackTrace: " + ex.StackTrace;
                }

                logMessage += Environment.NewLine + "--------------------------------------" + Environment.NewLine;

                // The relative path resolves against the process's current directory; each entry
                // ends with a dashed separator line.
                File.AppendAllText(logFilePath, logMessage);
            }
            catch
            {
                // 忽略日誌寫入失敗
            }
        }
    }
}
