using System.Runtime.CompilerServices;
using System.Windows.Threading;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// A <see cref="PropertyChangeHelper"/> that raises PropertyChanged on the thread of its
    /// dispatcher (the creating thread's by default), waiting until it is handled.
    /// </summary>
    public class AsyncPropertyChangeHelper : PropertyChangeHelper
    {
        private readonly Dispatcher m_propertyDispatcher;

        public AsyncPropertyChangeHelper() : this(null)
        {
        }

        public AsyncPropertyChangeHelper(Dispatcher dispatcher)
        {
            m_propertyDispatcher = dispatcher ?? Dispatcher.CurrentDispatcher;
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (m_propertyDispatcher.CheckAccess() || m_propertyDispatcher.HasShutdownStarted)
                base.OnPropertyChanged(propertyName);
            else
                m_propertyDispatcher.Invoke(DispatcherPriority.Send, (System.Action)(() => base.OnPropertyChanged(propertyName)));
        }
    }
}
