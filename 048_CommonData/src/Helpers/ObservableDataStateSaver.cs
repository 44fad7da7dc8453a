using System;

namespace Common.Data.Helpers
{
    /// <summary>
    /// Keeps the saving state (IsModified, HasNewData) of observable data across changes that are
    /// no user's edits, e.g. calibration data filled in: the state is put back on dispose.
    /// </summary>
    public sealed class ObservableDataStateSaver : IDisposable
    {
        private readonly ObservableData m_data;
        private readonly bool m_isModified;
        private readonly bool m_hasNewData;

        public ObservableDataStateSaver(ObservableData data)
        {
            m_data = data;
            if (m_data == null) return;
            m_isModified = m_data.IsModified;
            m_hasNewData = m_data.HasNewData;
        }

        public void Dispose()
        {
            if (m_data == null) return;
            m_data.IsModified = m_isModified;
            m_data.HasNewData = m_hasNewData;
        }
    }
}
