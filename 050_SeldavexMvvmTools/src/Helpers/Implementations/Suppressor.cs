using System;
using Seldavex.MvvmTools.Interfaces;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// Holds back an object's notifications from construction until disposed (for a using block);
    /// on release the object updates itself when <see cref="UpdateOnUnsuppress"/> says so.
    /// </summary>
    public sealed class Suppressor : IDisposable
    {
        private readonly ISuppressable m_target;
        private bool m_updateOnUnsuppress;
        private bool m_isDisposed;

        public Suppressor(ISuppressable target, bool updateOnUnsuppress = true)
        {
            m_target = target;
            m_updateOnUnsuppress = updateOnUnsuppress;
            m_target?.Suppress(true);
        }

        /// <summary>Sets whether the object updates itself when released.</summary>
        public void UpdateOnUnsuppress(bool update) => m_updateOnUnsuppress = update;

        public void Dispose()
        {
            if (m_isDisposed) return;
            m_isDisposed = true;
            m_target?.Suppress(false, m_updateOnUnsuppress);
        }
    }
}
