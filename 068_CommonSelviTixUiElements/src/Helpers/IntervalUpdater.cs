using System;
using System.Windows.Threading;

namespace SelviTixUiElements.Helpers
{
    /// <summary>
    /// Hands a value that changes often (e.g. a level being dragged) to its update action at most
    /// once per interval: the last value set wins, and the action runs on the creating thread's
    /// dispatcher.
    /// </summary>
    public class IntervalUpdater<T> : IDisposable
    {
        private readonly DispatcherTimer m_timer;
        private T m_value;
        private bool m_pending;

        public IntervalUpdater(Action<T> updateAction, T value, int intervalMilliseconds)
        {
            UpdateAction = updateAction;
            m_value = value;
            m_timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(intervalMilliseconds) };
            m_timer.Tick += OnTick;
        }

        public Action<T> UpdateAction { get; set; }

        public T Value
        {
            get => m_value;
            set
            {
                m_value = value;
                m_pending = true;
                if (!m_timer.IsEnabled) m_timer.Start();
            }
        }

        private void OnTick(object sender, EventArgs e)
        {
            if (!m_pending)
            {
                m_timer.Stop();
                return;
            }
            m_pending = false;
            UpdateAction?.Invoke(m_value);
        }

        public void Dispose()
        {
            m_timer.Stop();
            m_timer.Tick -= OnTick;
        }
    }
}
