/*
 * Keeps a client's database key beside its client data, and IsInDatabase is true whenever a key is
 * set. Subclasses supply the session and journal lists, which may be null; adding or removing then
 * only changes the item itself. Link takes another object's key and saves only when that key is
 * set.
 */
using System;
using Common.Interfaces.Data;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Data.Common
{
    /// <summary>
    /// Base of the clients (patients) of every store: the client data with the key of its row.
    /// </summary>
    public abstract class Client : ClientData, IClient
    {
        protected Client()
        {
        }

        protected Client(object dbKey)
        {
            DatabaseKey = dbKey;
        }

        [JsonIgnore]
        [CloneIgnore]
        public virtual object DatabaseKey { get; protected set; }

        [JsonIgnore]
        public virtual bool IsInDatabase => DatabaseKey != null;

        [JsonIgnore]
        public virtual DateTime DatabaseDate { get; protected set; }

        [JsonIgnore]
        [CloneIgnore]
        public abstract IObservableCollection<ISession> Sessions { get; }

        [JsonIgnore]
        [CloneIgnore]
        public abstract IObservableCollection<IJournal> Journals { get; }

        public virtual void Add(ISession session)
        {
            // The newest item goes in at index 0, and its Client points back here even when the
            // list is null.
            session.Client = this;
            Sessions?.Insert(0, session);
        }

        public virtual void Remove(ISession session)
        {
            // Unlinking comes first, so the session is unlinked even if the list is null or does
            // not hold it.
            session.Unlink();
            Sessions?.Remove(session);
        }

        public virtual void Add(IJournal journal)
        {
            journal.Client = this;
            Journals?.Insert(0, journal);
        }

        public virtual void Remove(IJournal journal)
        {
            journal.Unlink();
            Journals?.Remove(journal);
        }

        /// <summary>
        /// Without a store there is no row to write or read, so both report false.
        /// </summary>
        public virtual bool Save() => false;

        public virtual bool Load() => false;

        /// <summary>
        /// Deletes the client's row; the data in memory stays.
        /// </summary>
        public virtual void Unlink()
        {
            DatabaseKey = null;
        }

        public void RemoveFromDatabase() => Unlink();

        public virtual void Link(IDatabaseObject dbObject)
        {
            // A null object, or one without a key, leaves this client without a key, and nothing
            // is saved.
            DatabaseKey = dbObject?.DatabaseKey;
            if (IsInDatabase)
            {
                Save();
            }
        }
    }
}
