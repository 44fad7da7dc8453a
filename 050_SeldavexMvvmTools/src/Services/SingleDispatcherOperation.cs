using System;
using System.Windows.Threading;

namespace Seldavex.MvvmTools.Services
{
    /// <summary>
    /// Runs an action on the dispatcher of the thread that created it, once for any number of
    /// <see cref="BeginInvoke"/> calls made before it runs.
    /// </summary>
    public class SingleDispatcherOperation
    {
        private readonly Action m_action;
        private readonly DispatcherPriority m_priority;
        private readonly Dispatcher m_dispatcher = Dispatcher.CurrentDispatcher;
        private DispatcherOperation m_operation;

        public SingleDispatcherOperation(Action action, DispatcherPriority priority = DispatcherPriority.Background)
        {
            m_action = action;
            m_priority = priority;
        }

        /// <summary>Queues the action unless a run is pending already.</summary>
        public void BeginInvoke()
        {
            if (m_operation != null) return;
            m_operation = m_dispatcher.BeginInvoke(m_priority, new Action(Run));
        }

        private void Run()
        {
            m_operation = null;
            m_action();
        }
    }
}
