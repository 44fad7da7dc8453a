using System;
using System.Diagnostics;
using System.IO;

namespace Seldavex.MvvmTools.Services
{
    /// <summary>
    /// Writes lines to a log file as they come. The file starts with the log's name and start
    /// time; without append an older file is replaced. With duration each line begins with the
    /// time since the log was opened.
    /// </summary>
    public class LoggerService : IDisposable
    {
        private readonly object m_lock = new object();
        private readonly bool m_enableDuration;
        private readonly Stopwatch m_stopwatch = Stopwatch.StartNew();
        private StreamWriter m_writer;

        public LoggerService(string name, bool enableAppend, bool enableDuration, string logFilePath)
        {
            m_enableDuration = enableDuration;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(logFilePath)));
            m_writer = new StreamWriter(new FileStream(logFilePath, enableAppend ? FileMode.Append : FileMode.Create,
                                                       FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true };
            m_writer.WriteLine($"{name} {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
        }

        /// <summary>
        /// Writes one line; after Dispose nothing is written.
        /// </summary>
        public void Log(string text)
        {
            lock (m_lock)
            {
                m_writer?.WriteLine(m_enableDuration ? $"{m_stopwatch.Elapsed:hh\\:mm\\:ss\\.fff} {text}" : text);
            }
        }

        public void Dispose()
        {
            lock (m_lock)
            {
                m_writer?.Dispose();
                m_writer = null;
            }
        }
    }
}
