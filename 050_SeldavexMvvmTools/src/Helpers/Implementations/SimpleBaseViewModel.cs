using System;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// View model base that raises PropertyChanged and releases its resources on Dispose.
    /// </summary>
    public class SimpleBaseViewModel : PropertyChangeHelper, IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
