using System;

using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.Interfaces.Data
{
    /// <summary>
    /// A session is an observable collection of data sets that can also be backed up and stored in
    /// a database.
    /// </summary>
    public interface ISession : ISessionData, IObservableEnumerable<IDataSet>, IBackupable
    {
        Guid Guid { get; }
        Object DatabaseKey { get; }
        bool IsInDatabase { get; }
        DateTime DatabaseDate { get; }

        void Link(ISession session);
        /// <summary>
        /// Passing noNotifications true suppresses change notifications, useful for bulk loading.
        /// </summary>
        void Add(IDataSet dataSet, bool noNotifications = false);
        void Remove(IDataSet dataSet, bool noNotifications = false);
        void Clear(bool softClean = false);
        /// <summary>
        /// With asNew true the session is stored as a new record instead of updating the existing
        /// one.
        /// </summary>
        bool Save(bool asNew = false);
        /// <summary>
        /// Removes the session from the database.
        /// </summary>
        void Unlink();
        bool IsReadOnly { get; }

        /// <summary>A copy of the session with copies of its data sets.</summary>
        object Clone();
    }
}
