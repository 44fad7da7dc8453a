using System;
using System.Diagnostics;
using System.IO;

namespace Hardware.Impedance
{
    /// <summary>
    /// An outside program that a source runs beside itself while started (e.g. the program that
    /// fetches an instrument's records and exports them as files): started on construction,
    /// ended by Stop.
    /// </summary>
    public class HelperProcess
    {
        private Process m_process;

        /// <param name="path">Full path of the program</param>
        /// <param name="arguments">Command line, or null</param>
        /// <param name="workingDirectory">Working folder; null takes the program's own folder</param>
        /// <param name="exited">Called when the program ends, or null</param>
        public HelperProcess(string path, string arguments, string workingDirectory, EventHandler exited)
        {
            m_process = new Process
            {
                StartInfo = new ProcessStartInfo(path, arguments ?? string.Empty)
                {
                    WorkingDirectory = workingDirectory ?? Path.GetDirectoryName(path),
                    UseShellExecute = false
                }
            };

            if (exited != null)
            {
                m_process.EnableRaisingEvents = true;
                m_process.Exited += exited;
            }

            m_process.Start();
        }

        public void Stop()
        {
            if (m_process == null)
                return;

            try
            {
                if (!m_process.HasExited)
                    m_process.Kill();
            }
            catch (InvalidOperationException)
            {
                // It ended on its own in the meantime.
            }

            m_process.Dispose();
            m_process = null;
        }
    }
}
