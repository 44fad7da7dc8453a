/*
 * Holds a set of HIT curve data together with an optional RTG value and the calibration
 * conditions. The calibration time in those conditions becomes the set's calibration date. RTG is
 * rounded to two places when written and is cleared along with the collection.
 */
using System;
using Common.Data.Common;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.JsonConverters;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Data.Hit.Common
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class HitDataSet : CollectionDataSet<IHitCurveData>
    {
        private double? m_rangeToGround;
        /// <summary>
        /// Creates a set with no session, no database id and TestId 0.
        /// </summary>
        public HitDataSet()
            : this(null, null, (TestId)0)
        {
        }

        public HitDataSet(TestId testId)
            : this(null, null, testId)
        {
        }

        internal HitDataSet(ISession session, object dbId, TestId testId)
            : base(session, dbId)
        {
            TestId = testId;
        }

        [JsonConverter(typeof(NumberPrecisionConverter), 2)]
        public double? RTG
        {
            get { return m_rangeToGround; }
            set
            {
                // HasData depends on RTG, so its change notification is raised only when
                // SetProperty reports that the value actually changed.
                if (SetProperty(value, ref m_rangeToGround, "RTG")) OnPropertyChanged(nameof(HasData));
            }
        }

        /// <summary>
        /// A set that holds only a reference test gain still counts as having data.
        /// </summary>
        [JsonIgnore]
        [CloneIgnore]
        public override bool HasData => base.HasData || RTG != null;

        public override void Clear()
        {
            base.Clear();
            // Setting RTG through its property also raises HasData, so listeners see the set
            // become empty.
            RTG = null;
        }

        public HitCalibrationConditions HitCalibrationConditions
        {
            get; set;
        }

        [JsonIgnore]
        public override DateTime? CalibrationDate
        {
            // Null when no calibration conditions are set.
            get { return HitCalibrationConditions?.CalibrationTime; }
        }
    }
}
