/*
 * Runs a polling loop for sniffer agents that must be queried rather than notified. A one-shot
 * timer calls SearchDevices on every registered agent under the shared detector lock, then re-arms
 * itself so each round starts roughly m_timerTimeout ms after the previous one began.
 * StartDetection fires the first round at once, and Dispose stops and releases the timer.
 */
using Peldador.Gen2.Detector.Interfaces;
using log4net;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace Peldador.Gen2.Detector.Sniffers
{
    internal abstract class TimerBasedDevicesSniffer : BaseSniffer, IDisposable
    {
        /// <summary>
        /// Kept one-shot (period Infinite) and re-armed from the callback, so two rounds never run
        /// at the same time.
        /// </summary>
        private Timer m_timer;
        private bool m_disposedValue;
        private static readonly ILog m_log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Target period of one round in milliseconds, set by derived classes; the time spent
        /// searching is subtracted from it.
        /// </summary>
        protected int m_timerTimeout;

        protected TimerBasedDevicesSniffer(object detectorLock) : base(detectorLock)
        {
            m_disposedValue = false;
            m_timer = new Timer(OnTimerElapsed, null, Timeout.Infinite, Timeout.Infinite);
        }

        private void OnTimerElapsed(object state)
        {
            Stopwatch watcher = Stopwatch.StartNew();

            lock (m_lock)
            {
                // Each agent is cast to ITimerBasedSnifferAgent; a failure in one agent is logged
                // and the loop goes on to the next.
                foreach (var agent in m_agents)
                {
                    try
                    {
                        ((ITimerBasedSnifferAgent)agent).SearchDevices();
                    }
                    catch (Exception ex)
                    {
                        m_log.Error("Error while searching timer based devices", ex);
                    }
                }
            }

            watcher.Stop();
            int durationMs = (int)watcher.ElapsedMilliseconds;

            // For example, with m_timerTimeout 1000 and a 300 ms search the next round starts
            // after 700 ms; a 1200 ms search gives -200, which is replaced by 50 below.
            int waitCheckPerf = m_timerTimeout - durationMs;

            if (waitCheckPerf < 0)
            {
                //We have balanced the amount of time with a specific amount of instruments. Do not return to 0.
                waitCheckPerf = 50;
            }

            try
            {
                m_timer.Change(waitCheckPerf, Timeout.Infinite);
            }
            catch (ObjectDisposedException)
            {
                // The sniffer was disposed while the search was running; nothing to reschedule.
            }
        }

        public override void StartDetection()
        {
            m_timer.Change(0, Timeout.Infinite);
        }

        private void Dispose(bool disposing)
        {
            if (!m_disposedValue)
            {
                if (disposing)
                {
                    m_log.Info("Stopping the detection of timer based devices");
                    m_timer.Change(Timeout.Infinite, Timeout.Infinite);
                    m_timer.Dispose();
                }

                m_disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
