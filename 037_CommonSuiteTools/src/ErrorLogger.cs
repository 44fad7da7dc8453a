/*
 * Turns text lines or exceptions into a report and appends it to "<name>.log" in the configured
 * error log folder, or writes it to Trace when no folder is configured. Every overload ends in
 * Log(bool, string, string[]), which can put a timestamp line first. Exceptions become text
 * through ToErrorString, which adds their Data entries. A shared lock keeps concurrent appends
 * apart, and any exception raised while writing is swallowed.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Common.SuiteTools
{
    /// <summary>
    /// Appends error reports to "&lt;name&gt;.log" in the configuration's error log folder.
    /// </summary>
    public static class ErrorLogger
    {
        /// <summary>
        /// Held around both directory creation and the append so that two reports never interleave
        /// in one file.
        /// </summary>
        private static readonly object m_lock = new object();

        public static void Log(string name, params string[] lines) => Log(false, name, lines);

        public static void Log(string name, Exception e, string message = null) => Log(false, name, e, message);

        public static void Log(bool withTime, string name, Exception e, string message = null)
        {
            // With no message, only the exception text is written; otherwise the message is the
            // first line. A null exception gives a null string, which AppendLine writes as an
            // empty line.
            Log(withTime, name, string.IsNullOrEmpty(message) ? new[] { e.ToErrorString() } : new[] { message, e.ToErrorString() });
        }

        public static void LogWithTime(string name, params string[] lines) => Log(true, name, lines);

        public static void LogWithTime(string name, Exception e) => Log(true, name, e);

        public static void Log(bool withTime, string name, params string[] lines)
        {
            var text = new StringBuilder();
            if (withTime)
                text.AppendLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            foreach (var line in lines ?? new string[0])
                text.AppendLine(line);

            try
            {
                var folder = SuiteProps.Configuration?.ErrorLogPath;
                // With no configuration or an empty path, nothing touches the disk.
                if (string.IsNullOrEmpty(folder))
                {
                    Trace.WriteLine((name ?? "Error") + ": " + text);
                    return;
                }

                lock (m_lock)
                {
                    Directory.CreateDirectory(folder);
                    // A null or empty name writes to "Error.log"; the name "Fitting" writes to
                    // "Fitting.log".
                    File.AppendAllText(Path.Combine(folder, (string.IsNullOrEmpty(name) ? "Error" : name) + ".log"), text.ToString());
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>The name with the current time appended, so that each report gets its own file</summary>
        public static string TimedName(string name) => $"{name}_{DateTime.Now:yyyy-MM-dd_HH.mm.ss.fff}";

        /// <summary>The exception as text, followed by the entries of its Data (such as the JSON class and file)</summary>
        public static string ToErrorString(this Exception e)
        {
            if (e == null)
                return null;
            var text = new StringBuilder(e.ToString());
            // Each entry is added as "key: value" on its own line.
            foreach (DictionaryEntry entry in e.Data)
                text.Append(Environment.NewLine).Append(entry.Key).Append(": ").Append(entry.Value);
            return text.ToString();
        }
    }
}
