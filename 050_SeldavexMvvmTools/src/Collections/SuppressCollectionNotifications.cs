using System;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Seldavex.MvvmTools.Collections
{
    /// <summary>
    /// Holds back the change notifications of a collection for a using block, e.g. while it is
    /// filled; on disposal they resume (with a Reset when resetOnEnable).
    /// </summary>
    public sealed class SuppressCollectionNotifications : IDisposable
    {
        private ISuppressableNotifications m_collection;
        private readonly bool m_resetOnEnable;

        public SuppressCollectionNotifications(ISuppressableNotifications collection, bool resetOnEnable = true)
        {
            m_collection = collection;
            m_resetOnEnable = resetOnEnable;
            m_collection?.SuppressNotifications(true);
        }

        public void Dispose()
        {
            m_collection?.SuppressNotifications(false, m_resetOnEnable);
            m_collection = null;
        }
    }
}
