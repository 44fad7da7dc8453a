using Common.Data.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Common.Data.Hit.Common
{
    /// <summary>
    /// Homogeneous data
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class HitDataSet<T> : CollectionDataSet<T>, IList<T> where T : class, IData, IHitCurveData
    {
        #region Constructors // =================================================
        /// <summary>
        /// Default constructor
        /// </summary>
        public HitDataSet() : this(null, null, 0) { }
        /// <summary>
        /// Creates an empty set tied to the given test, with no session or database id, the same as
        /// the default constructor apart from its test id of 0.
        /// </summary>
        public HitDataSet(TestId testId) : this(null, null, testId) { }
        /// <summary>
        /// Session and database id go to the base collection, and only the test id is set here.
        /// </summary>
        internal HitDataSet(ISession session, object dbId, TestId testId) : base(session, dbId)
        {
            TestId = testId;
        }

        public HitCalibrationConditions HitCalibrationConditions { get; set; }

        /// <summary>
        /// Kept out of JSON output because the value is derived from HitCalibrationConditions.
        /// </summary>
        [JsonIgnore]
        public override DateTime? CalibrationDate
        {
            // Gives null while no calibration conditions are assigned, otherwise their calibration
            // time.
            get { return HitCalibrationConditions?.CalibrationTime; }
        }
        #endregion
    }
}
