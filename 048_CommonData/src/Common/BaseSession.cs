using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using Common.Data.Helpers;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Data.Common
{
    /// <summary>
    /// Base of the sessions of every store. A session read from a database starts with
    /// m_isLoaded = false and reads its data sets on first access; null means a new session.
    /// </summary>
    [JsonObject]
    public abstract class BaseSession : SessionData, ISession
    {
        protected bool? m_isLoaded;
        private DateTime m_creationDate;
        private DateTime m_databaseDate;
        private string m_description;
        private IJournal m_journal;

        protected BaseSession()
        {
        }

        protected BaseSession(ModuleId moduleId, Earside earside, IClient client = null) : base(moduleId, earside, client)
        {
        }

        public override event NotifyCollectionChangedEventHandler CollectionChanged;

        public abstract Guid Guid { get; protected set; }

        [JsonIgnore]
        public abstract object DatabaseKey { get; protected set; }

        [JsonIgnore]
        public virtual bool IsInDatabase => DatabaseKey != null;

        [JsonIgnore]
        public virtual DateTime DatabaseDate
        {
            get => m_databaseDate;
            protected set => m_databaseDate = value;
        }

        public override DateTime CreationDate
        {
            get => m_creationDate;
            set => SetProperty(value, ref m_creationDate);
        }

        /// <summary>
        /// The stored description, or the module and side text while none is stored.
        /// </summary>
        [JsonIgnore]
        public new virtual string Description
        {
            get => m_description ?? base.Description;
            set => SetProperty(value, ref m_description);
        }

        [JsonIgnore]
        [CloneIgnore]
        public virtual IJournal Journal
        {
            get => m_journal;
            set => SetProperty(value, ref m_journal);
        }

        [JsonIgnore]
        public virtual bool IsReadOnly => DatabaseManager.Database?.IsReadOnly == true;

        [JsonProperty]
        public override IList<IDataSet> DataSets
        {
            get
            {
                Load();
                return m_dataSets;
            }
        }

        /// <summary>
        /// Reads the data sets of a stored session; returns false when nothing was read.
        /// </summary>
        protected virtual bool Load() => false;

        public abstract bool Save(bool asNew = false);

        /// <summary>
        /// Deletes the stored session; the data in memory stays.
        /// </summary>
        public virtual void Unlink()
        {
            DatabaseKey = null;
        }

        /// <summary>
        /// Makes this session refer to the stored entry of <paramref name="session"/>, and writes
        /// this session's data there.
        /// </summary>
        public virtual void Link(ISession session)
        {
            DatabaseKey = session?.DatabaseKey;
            if (session != null)
            {
                Guid = session.Guid;
                DatabaseDate = session.DatabaseDate;
            }
            if (IsInDatabase)
            {
                Save();
            }
        }

        /// <summary>
        /// Sets the stored description to the module and side text, when forced or when none is set.
        /// </summary>
        protected bool UpdateDescription(bool force = false)
        {
            if (!force && m_description != null)
            {
                return false;
            }
            Description = base.Description;
            return true;
        }

        public void Add(IDataSet dataSet, bool noNotifications = false)
        {
            if (dataSet == null || m_dataSets.Contains(dataSet))
            {
                return;
            }
            dataSet.Session = this;
            dataSet.PropertyChanged += OnDataSetPropertyChanged;
            m_dataSets.Add(dataSet);
            if (!noNotifications)
            {
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, dataSet, m_dataSets.Count - 1));
                OnPropertyChanged(nameof(HasData));
                OnPropertyChanged(nameof(HasNewData));
            }
        }

        public void Remove(IDataSet dataSet, bool noNotifications = false)
        {
            int index = m_dataSets.IndexOf(dataSet);
            if (index < 0)
            {
                return;
            }
            dataSet.PropertyChanged -= OnDataSetPropertyChanged;
            m_dataSets.RemoveAt(index);
            if (!noNotifications)
            {
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, dataSet, index));
                OnPropertyChanged(nameof(HasData));
            }
        }

        /// <summary>
        /// A soft clean unloads the data sets of a stored session so they are read again on the next
        /// access; otherwise (or for a session not stored) every data set is cleared and removed.
        /// </summary>
        public void Clear(bool softClean = false)
        {
            foreach (var dataSet in m_dataSets)
            {
                dataSet.PropertyChanged -= OnDataSetPropertyChanged;
                if (!softClean || !IsInDatabase)
                {
                    dataSet.Clear();
                }
            }
            m_dataSets.Clear();
            if (softClean && IsInDatabase)
            {
                m_isLoaded = false;
            }
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            OnPropertyChanged(nameof(HasData));
            OnPropertyChanged(nameof(HasNewData));
        }

        /// <summary>
        /// Copies dates, device, group, description and clones of the data sets into
        /// <paramref name="clone"/>; its Guid and database key stay its own.
        /// </summary>
        protected void CloneTo(BaseSession clone)
        {
            clone.CreationDate = CreationDate;
            clone.Version = Version;
            clone.Group = Group;
            clone.DeviceName = DeviceName;
            clone.DeviceSerial = DeviceSerial;
            clone.m_description = m_description;
            foreach (var dataSet in DataSets.ToList())
            {
                clone.Add((IDataSet)dataSet.Clone(), true);
            }
        }

        /// <summary>
        /// The data set as JSON (UTF-8), compressed when asked.
        /// </summary>
        public static byte[] ToBinary(IDataSet dataSet, bool compress = false)
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = new StreamWriter(stream, new UTF8Encoding(false), 4096, true))
                {
                    SessionSerializerHelper.GetSerializer().Serialize(writer, dataSet);
                }
                var data = stream.ToArray();
                return compress ? SuiteProps.CompressData(data) : data;
            }
        }

        /// <summary>
        /// Fills the data set from what <see cref="ToBinary"/> wrote; false when there is no data.
        /// </summary>
        public static bool FromBinary(IDataSet dataSet, byte[] data, bool compressed = false)
        {
            if (data == null || data.Length == 0 || !(dataSet is BaseDataSet baseDataSet))
            {
                return false;
            }
            if (compressed)
            {
                data = SuiteProps.DecompressData(data);
            }
            if (data == null)
            {
                return false;
            }
            baseDataSet.Load(new MemoryStream(data));
            return true;
        }

        public bool SaveBackup(Stream stream, bool leaveOpen = false)
        {
            try
            {
                using (var writer = new StreamWriter(stream, new UTF8Encoding(false), 4096, leaveOpen))
                {
                    SessionSerializerHelper.GetSerializer().Serialize(writer, this);
                }
                return true;
            }
            catch (Exception e)
            {
                ErrorLogger.Log("SessionBackup", e);
            }
            return false;
        }

        public bool LoadBackup(Stream stream) => LoadBackup(stream, false);

        /// <summary>
        /// Replaces the data sets with those of the backup; restored data counts as new, unsaved data.
        /// </summary>
        public bool LoadBackup(Stream stream, bool leaveOpen)
        {
            try
            {
                Load();
                Clear();
                using (var reader = new StreamReader(stream, Encoding.UTF8, true, 4096, leaveOpen))
                {
                    SessionSerializerHelper.GetSerializer().Populate(reader, this);
                }
                foreach (var dataSet in m_dataSets)
                {
                    dataSet.Session = this;
                    dataSet.PropertyChanged += OnDataSetPropertyChanged;
                }
                HasNewData = IsModified = HasData;
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                OnPropertyChanged(nameof(HasData));
                return true;
            }
            catch (Exception e)
            {
                ErrorLogger.Log("SessionBackup", e);
            }
            return false;
        }
    }
}
