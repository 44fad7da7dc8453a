using System;
using Common.Interfaces.Data;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Data.Common
{
    /// <summary>
    /// Base of the journals of every store: the journal text of one client and one day.
    /// </summary>
    public abstract class Journal : JournalData, IJournal
    {
        protected Journal()
        {
        }

        protected Journal(IClient client, object dbKey = null)
        {
            Client = client;
            DatabaseKey = dbKey;
        }

        public virtual Guid Guid { get; protected set; } = Guid.NewGuid();

        [JsonIgnore]
        [CloneIgnore]
        public virtual object DatabaseKey { get; protected set; }

        [JsonIgnore]
        public virtual bool IsInDatabase => DatabaseKey != null;

        [JsonIgnore]
        [CloneIgnore]
        public IClient Client { get; set; }

        public abstract void Save();

        /// <summary>
        /// Deletes the stored journal; the text in memory stays.
        /// </summary>
        public virtual void Unlink()
        {
            DatabaseKey = null;
        }
    }
}
