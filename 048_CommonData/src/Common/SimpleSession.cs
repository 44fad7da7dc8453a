/*
 * A session with no database behind it. Each instance has its own Guid from Guid.NewGuid, the key
 * reads as null, the database date is the default DateTime, and Save and Load do nothing and
 * return false. Clone builds a new instance through the module and earside constructor and then
 * copies its state into it with CloneTo.
 */
using System;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Newtonsoft.Json;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Data.Common
{
    /// <summary>
    /// Simple session, that replaces real session data inside a <see cref="BackupData"/> object.
    /// </summary>
    [JsonObject]
    public class SimpleSession : BaseSession
    {
        Guid m_guid;


        /// <summary>
        /// Unlike the other constructor, this one leaves CreationDate unset.
        /// </summary>
        public SimpleSession()
        {
            m_guid = Guid.NewGuid();
        }

        public SimpleSession(ModuleId moduleId, Earside earside, IClient client = null) 
            : base(moduleId, earside, client)
        {
            m_guid = Guid.NewGuid();
            CreationDate = DateTime.Now;
        }


        public override Guid Guid
        {
            get { return m_guid; }
            protected set { m_guid = value; }
        }


        [CloneIgnore]
        [JsonIgnore]
        public override Object DatabaseKey
        {
            get { return null; }
            // Assignments are dropped, so DatabaseKey always reads null.
            protected set { } // ignore
        }

        [JsonIgnore]
        public override DateTime DatabaseDate
        {
            get { return new DateTime(); }
        }


        public override Boolean Save(Boolean asNew = false)
        {
            // ignore
            return false;
        }

        protected override Boolean Load()
        {
            // ignore
            return false;
        }

        public override object Clone()
        {
            // The constructor gives the clone a fresh Guid and the current time before CloneTo
            // copies this session's state.
            var clone = new SimpleSession(ModuleId, Earside, m_client);
            CloneTo(clone);
            return clone;
        }
    }
}
