/*
 * Tinnitus data set whose point collection may be stored either as current JSON or as an older
 * byte payload. During deserialization the set registers itself as
 * TinnitusDataSetConverter.Target, so the converter can hand a legacy string to LegacyData, and
 * the target is cleared afterwards. LegacyData counts toward HasData, is cleared with the
 * collection and is copied on Clone. The calibration date is the earliest one among the points'
 * transducers.
 */
using System;
using System.Linq;
using Common.Data.Common;
using Common.Data.Helpers;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Data.Tinnitus
{
    public class TinnitusDataSet : CollectionDataSet<TinnitusPoint>
    {
        private byte[] m_legacyData;

        public TinnitusDataSet()
            : this(null, null)
        {
        }

        internal TinnitusDataSet(ISession session, object dbId)
            : base(TestId.Tinnitus, session, dbId)
        {
        }

        /// <summary>
        /// Reading goes through the converter. The converter cannot write, so serialization uses
        /// Json.NET's default handling.
        /// </summary>
        [JsonConverter(typeof(TinnitusDataSetConverter))]
        public override AsyncObservableDataCollection<TinnitusPoint> Data
        {
            get { return base.Data; }
            set { base.Data = value; }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public byte[] LegacyData
        {
            get { return m_legacyData; }
            set
            {
                // This is a reference comparison, so assigning a different array with equal
                // contents still marks the set modified.
                if (value != m_legacyData)
                {
                    m_legacyData = value;
                    IsModified = true;
                    OnPropertyChanged("HasData");
                }
            }
        }

        public override void Clear()
        {
            base.Clear();
            LegacyData = null;
        }

        [JsonIgnore]
        [CloneIgnore]
        public override bool HasData
        {
            get { return base.HasData || LegacyData != null; }
        }

        [JsonIgnore]
        public override DateTime? CalibrationDate
        {
            get
            {
                // Points without a transducer calibration date are skipped, and the result is null
                // when none remain. For example, two points calibrated on different days give the
                // earlier day.
                return (from p in this
                    where p != null && p.TransducerData?.CalibrationDate != null
                    orderby p.TransducerData?.CalibrationDate
                    select p.TransducerData?.CalibrationDate).FirstOrDefault();
            }
        }

        [System.Runtime.Serialization.OnDeserializing()]
        internal void OnDeserializing(System.Runtime.Serialization.StreamingContext c)
        {
            // Must be set before Data is read, so the converter has a set to receive the legacy
            // bytes.
            TinnitusDataSetConverter.Target = this;
        }
 
        [System.Runtime.Serialization.OnDeserialized()]
        internal void OnDeserialized(System.Runtime.Serialization.StreamingContext c)
        {
            TinnitusDataSetConverter.Target = null;
        }

        public override object Clone()
        {
            var newDataSet = (TinnitusDataSet)CloneDataSet(new TinnitusDataSet());
            // ToArray copies the bytes, so the clone does not share the array with this set.
            newDataSet.LegacyData = LegacyData?.ToArray();
            return newDataSet;
        }
    }
}
