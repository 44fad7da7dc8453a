using System;
using System.IO;
using Common.Data.Helpers;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Data.Common
{
    /// <summary>
    /// Base of every data set: the test it belongs to, the session holding it and its database key.
    /// </summary>
    [JsonObject]
    public abstract class BaseDataSet : ObservableData, IDataSet
    {
        protected BaseDataSet(TestId testId = TestId.None, object dbKey = null)
        {
            TestId = testId;
            DatabaseKey = dbKey;
        }

        protected BaseDataSet(ISession session, object dbKey = null) : this(TestId.None, dbKey)
        {
            Session = session;
        }

        [JsonProperty]
        public TestId TestId { get; protected set; }

        public int? Version { get; set; }

        [JsonIgnore]
        [CloneIgnore]
        public ISession Session { get; set; }

        [JsonIgnore]
        [CloneIgnore]
        public object DatabaseKey { get; set; }

        [JsonIgnore]
        public virtual DateTime? CalibrationDate => null;

        public virtual DateTime? GetCalibrationDate(bool oldest = false) => CalibrationDate;

        public virtual void Clear()
        {
        }

        /// <summary>
        /// Fills this set from the JSON that <see cref="BaseSession.ToBinary"/> writes.
        /// </summary>
        public virtual void Load(Stream stream)
        {
            using (var reader = new StreamReader(stream))
            {
                SessionSerializerHelper.GetSerializer().Populate(reader, this);
            }
        }

        /// <summary>
        /// Copies this set into <paramref name="target"/> (a new instance of the same type when null);
        /// the copy keeps the test id but belongs to no session and has no database key.
        /// </summary>
        protected BaseDataSet CloneDataSet(BaseDataSet target = null)
        {
            var clone = (BaseDataSet)CloneHelper.CloneObject(this, target);
            clone.IsModified = IsModified;
            clone.HasNewData = HasNewData;
            return clone;
        }

        public override object Clone() => CloneDataSet();
    }
}
