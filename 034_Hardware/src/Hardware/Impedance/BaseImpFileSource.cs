using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Hardware.Impedance
{
    /// <summary>
    /// Base of the sources that import the files an instrument (or its helper program) writes:
    /// a watcher on the data folder hands each new or rewritten file to ProcessFile, and a file
    /// picked by the user comes through LoadFile.
    /// </summary>
    public abstract class BaseImpFileSource : BaseImpSource
    {
        private const int c_openTimeout = 10000;
        private const int c_retryDelay = 100;

        private FileSystemWatcher m_watcher;
        private readonly Dictionary<string, DateTime> m_processed = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Extension (".apx") of the files the watcher takes; null takes every file.</summary>
        protected string AllowedFileExtension { get; set; }

        public override bool CanLoadFiles => true;

        public override void LoadFile(string path)
        {
            ProcessFile(path, true);
        }

        protected abstract void ProcessFile(string path, bool manualLoad);

        protected virtual bool CanProcessFile(string path)
        {
            return true;
        }

        protected void StartFileWatcher(string path = null)
        {
            StopFileWatcher();

            path = path ?? DataPath;
            Directory.CreateDirectory(path);

            m_watcher = new FileSystemWatcher(path, "*" + AllowedFileExtension)
            {
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite
            };
            m_watcher.Created += OnFileChanged;
            m_watcher.Changed += OnFileChanged;
            m_watcher.Renamed += OnFileChanged;
            m_watcher.EnableRaisingEvents = true;
        }

        protected void StopFileWatcher()
        {
            if (m_watcher == null)
                return;

            m_watcher.EnableRaisingEvents = false;
            m_watcher.Dispose();
            m_watcher = null;
        }

        /// <summary>
        /// One write raises several watcher events: a file is processed once per write time.
        /// </summary>
        private void OnFileChanged(object sender, FileSystemEventArgs e)
        {
            try
            {
                if (!CanProcessFile(e.FullPath) || !File.Exists(e.FullPath))
                    return;

                var writeTime = File.GetLastWriteTimeUtc(e.FullPath);
                lock (m_processed)
                {
                    if (m_processed.TryGetValue(e.FullPath, out var time) && time == writeTime)
                        return;
                    m_processed[e.FullPath] = writeTime;
                }

                ProcessFile(e.FullPath, false);
            }
            catch (Exception ex)
            {
                SendError(ex.Message);
            }
        }

        /// <summary>
        /// Waits until the writer has let go of the file; false when it is still held after
        /// timeout milliseconds.
        /// </summary>
        protected bool WaitForFile(string path, int timeout)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeout);
            while (true)
            {
                try
                {
                    using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None))
                        return true;
                }
                catch (FileNotFoundException)
                {
                    return false;
                }
                catch (IOException)
                {
                    if (DateTime.UtcNow >= end)
                        return false;
                    Thread.Sleep(c_retryDelay);
                }
            }
        }

        /// <summary>The file opened for reading once free; null (and an error sent) if it cannot be.</summary>
        protected FileStream OpenFile(string path)
        {
            try
            {
                if (WaitForFile(path, c_openTimeout))
                    return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                SendError("File is in use: " + path);
            }
            catch (Exception ex)
            {
                SendError(ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Infrared link of the instrument: a device that is not driven here; the source takes
        /// the files found in its data folder.
        /// </summary>
        protected void StartIr()
        {
        }

        protected void StopIr()
        {
        }
    }
}
