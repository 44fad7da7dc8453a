using System;
using System.Windows.Input;
using System.Windows.Threading;

namespace Seldavex.MvvmTools.Services
{
    /// <summary>
    /// Sets the wait cursor on the calling (UI) thread and clears it when that thread's dispatcher is idle.
    /// </summary>
    public class BusyCursorService : IBusyCursorService
    {
        bool m_busy;

        public void StartBusy()
        {
            if (m_busy)
                return;
            m_busy = true;
            Mouse.OverrideCursor = Cursors.Wait;
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                Mouse.OverrideCursor = null;
                m_busy = false;
            }));
        }
    }
}
