/*
 * Each call becomes one line holding the local time to the second, the level and the message, and
 * is appended under a lock shared by all callers in the process, so concurrent lines don't
 * interleave.
 */
using System;
using System.IO;

namespace EBI.Common
{
    /// <summary>
    /// Appends the service's log lines to EbiService.log in the program's folder, one write at a time.
    /// </summary>
    public static class EbiLogger
    {
        public static readonly string FilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EbiService.log");
        private static readonly object _lock = new object();

        public static void Info(string message)
        {
            Write("INFO", message, null);
        }

        public static void Trace(string message)
        {
            Write("TRACE", message, null);
        }

        public static void Error(string message, Exception ex)
        {
            Write("ERROR", message, ex);
        }

        private static void Write(string level, string message, Exception ex)
        {
            // For Error("Load failed", ex) the text is "2026-12-01 06:00:00 ERROR Load failed: "
            // followed by the exception's ToString(), which may run over several lines; without an
            // exception, nothing follows the message.
            string line = String.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}{3}{4}", DateTime.Now, level, message,
                ex == null ? "" : ": ", ex) + Environment.NewLine;
            lock (_lock)
            {
                File.AppendAllText(FilePath, line);
            }
        }
    }
}
