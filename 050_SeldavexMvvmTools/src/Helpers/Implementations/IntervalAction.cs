using System;
using System.Threading;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// Runs an action once, <see cref="Interval"/> milliseconds after the interval was last set; each
    /// new setting restarts the wait, 0 or <see cref="Stop"/> cancels it.
    /// </summary>
    public class IntervalAction<T> : IDisposable
    {
        private readonly Action<T> m_action;
        private readonly T m_parameter;
        private readonly Timer m_timer;
        private int m_interval;

        public IntervalAction(Action<T> action, int interval, T parameter)
        {
            m_action = action;
            m_parameter = parameter;
            m_timer = new Timer(_ => m_action(m_parameter), null, Timeout.Infinite, Timeout.Infinite);
            Interval = interval;
        }

        public int Interval
        {
            get => m_interval;
            set
            {
                m_interval = value;
                m_timer.Change(value > 0 ? value : Timeout.Infinite, Timeout.Infinite);
            }
        }

        public void Stop()
        {
            m_timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        public void Dispose()
        {
            m_timer.Dispose();
        }
    }
}
