/*
 * Data types for real-ear measurements. They include a curve collection that reports calibration
 * times, holders for calibration and signal conditions, a base curve with conditions, calibration
 * data, comment, colour and creation time, a point-carrying curve with an SII value and an
 * optional prescription target, and the target itself. Curves raise change notifications through
 * SetProperty, and RemCurveData adds explicit notifications for in-place point edits. Cloning
 * deep-copies conditions, calibration conditions and points, while target data stays shared.
 */
using System;
using System.Collections.Generic;
using Common.Data.Common;
using Common.Data.Helpers;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;
using Seldavex.MvvmTools.Extensions;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using System.Linq;
using System.Windows.Media;

namespace Common.Data.Rem.Common
{
    #region [BaseRemDataSet<T>]

    /// <summary>
    /// Every element is a BaseRemCurveData, so the as casts in the queries below fail only for null
    /// entries.
    /// </summary>
    public class BaseRemDataSet<T> : CollectionDataSet<T> where T : BaseRemCurveData
    {
        #region [CON- / DESTRUCTION]

        public BaseRemDataSet(TestId testId = TestId.None) : base(testId)
        {
        }

        public BaseRemDataSet(ISession session, object dbId) : base(session, dbId)
        {
        }

        #endregion

        #region [PROPERTIES]    

        /// <summary>
        /// Earliest calibration time among the curves that have one. Null elements and curves whose
        /// CalConditions or CalibrationTime is null are skipped. Of two calibrated curves an hour
        /// apart, the earlier time wins; with no calibrated curve the result is null.
        /// </summary>
        [JsonIgnore]
        public override DateTime? CalibrationDate
        {
            get
            {
                var curves = this.Where(curve =>
                    {
                        var c = (curve as BaseRemCurveData);

                        if (c == null)
                            return false;

                        return (c.CalConditions?.CalibrationTime != null);
                    })
                    .OrderBy(c => c.CalConditions?.CalibrationTime)
                    .FirstOrDefault();

                return curves?.CalConditions?.CalibrationTime;
            }
        }

        /// <summary>
        /// With oldest true this returns the same earliest time as CalibrationDate. The default,
        /// false, orders descending and returns the latest time, so of two curves an hour apart it
        /// yields the later one.
        /// </summary>
        public override DateTime? GetCalibrationDate(bool oldest=false)
        {
            if (oldest)
            {
                var curves = this.Where(curve =>
                    {
                        var c = (curve as BaseRemCurveData);

                        if (c == null)
                            return false;

                        return (c.CalConditions?.CalibrationTime != null);
                    })
                    .OrderBy(c => c.CalConditions?.CalibrationTime)
                    .FirstOrDefault();

                return curves?.CalConditions?.CalibrationTime;
            }
            else
            {
                var curves = this.Where(curve =>
                    {
                        var c = (curve as BaseRemCurveData);

                        if (c == null)
                            return false;

                        return (c.CalConditions?.CalibrationTime != null);
                    })
                    .OrderByDescending(c => c.CalConditions?.CalibrationTime)
                    .FirstOrDefault();

                return curves?.CalConditions?.CalibrationTime;
            }
        }

        #endregion
    }

    #endregion

    #region [RemCalibrationConditions]

    /// <summary>
    /// Calibration record of a REM measurement, copied whole by CloneHelper. BaseRemCurveData holds
    /// one per curve, null until assigned.
    /// </summary>
    public class RemCalibrationConditions : ICloneable
    {
        #region [PROPERTIES]

        public string DeviceName { get; set; }

        public string DeviceSerial { get; set; }

        public string MicrophoneSerial { get; set; }

        public DateTime? CalibrationTime { get; set; }

        #endregion

        #region [IClonable]

        public virtual object Clone()
        {
            return CloneHelper.CloneObject(this);
        }

        #endregion
    }

    #endregion

    #region [RemCurveConditions]

    public class RemCurveConditions : ObservableData
    {
        #region [FIELDS]

        private SignalType m_signalType;
        private RemOutputType m_outputType;
        private double? m_signalLevel;
        private int? m_signalFrequency;
        private bool m_inCoupler;

        #endregion

        #region [PROPERTIES]

        public SignalType SignalType
        {
            get { return m_signalType; }
            set { SetProperty(value, ref m_signalType, nameof(SignalType)); }
        }

        public RemOutputType OutputType
        {
            get { return m_outputType; }
            set { SetProperty(value, ref m_outputType, nameof(OutputType)); }
        }

        /// <summary>
        /// JSON conversion of the level passes through NumberPrecisionConverter with argument 2;
        /// SII uses 4.
        /// </summary>
        [JsonConverter(typeof(global::Common.Interfaces.JsonConverters.NumberPrecisionConverter),2)]
        public double? SignalLevel
        {
            get { return m_signalLevel; }
            set { SetProperty(value, ref m_signalLevel, nameof(SignalLevel)); }
        }

        public int? SignalFrequency
        {
            get { return m_signalFrequency; }
            set { SetProperty(value, ref m_signalFrequency, nameof(SignalFrequency)); }
        }

        public bool InCoupler
        {
            get { return m_inCoupler; }
            set { SetProperty(value, ref m_inCoupler, nameof(InCoupler)); }
        }

        public RemCurveConditions()
        {

        }

        #endregion
    }

    #endregion

    #region [BaseRemCurveData]

    /// <summary>
    /// Base REM curve. Conditions start as a fresh object, calibration conditions start null, and
    /// CreateTime defaults to the local construction time, which IsLinked compares to pair curves.
    /// </summary>
    [JsonObject]
    public class BaseRemCurveData : ObservableData, IRemCurveData, ICurveDataComment, ICurveDataColor
    {
        #region [FIELDS]

        private RemCurveConditions m_conditions = new RemCurveConditions();

        private RemCalibrationConditions m_calConditions;

        private DateTime m_createTime = DateTime.Now;

        private string m_comment;

        private Color? m_color;

        #endregion

        #region [PROPERTIES]

        public RemCurveConditions Conditions
        {
            get { return m_conditions; }
            set { SetProperty(value, ref m_conditions, nameof(Conditions)); }
        }

        public RemCalibrationConditions CalConditions
        {
            get { return m_calConditions; }
            set { SetProperty(value, ref m_calConditions, nameof(CalConditions));}
        }

        public string Comment
        {
            get { return m_comment; }
            set { SetProperty(value, ref m_comment, nameof(Comment)); }
        }

        /// <summary>
        /// Static and writable, so changing it alters the linking window for every curve at once.
        /// </summary>
        public static int LinkedDataTimeDifference = 3;

        /// <summary>
        /// Returns true if both curves were created within LinkedDataTimeDifference seconds of each other
        /// </summary>
        /// <param name="toCurve">BaseRemCurveData to compare with</param>
        /// <returns>true if linked else false</returns>
        public bool IsLinked(BaseRemCurveData toCurve)
        {
            // Uses the absolute difference, so the test is symmetric and inclusive: curves 3
            // seconds apart are linked, curves 3.5 seconds apart are not.
            return (Math.Abs(CreateTime.Subtract(toCurve.CreateTime).TotalSeconds) <= LinkedDataTimeDifference);
        }

        public DateTime CreateTime
        {
            get { return m_createTime; }
            set { SetProperty(value, ref m_createTime, nameof(CreateTime)); }
        }

        public Color? Color
        {
            get { return m_color; }
            set { SetProperty(value, ref m_color, nameof(Color)); }
        }

        #endregion

        #region [IObservableData]

        public override bool IgnoreDataObservableProperty(string propertyName)
        {
            return (base.IgnoreDataObservableProperty(propertyName) || propertyName == nameof(Color));
        }

        #endregion

        #region [IClonable]

        /// <summary>
        /// Typed wrapper over Clone. The as cast yields null instead of throwing when the copy is
        /// not a T.
        /// </summary>
        public new T Clone<T>() where T : class,IRemCurveData
        {
            return (Clone() as T);
        }

        public override object Clone()
        {
            // Conditions and calibration conditions are replaced by their own clones, so the copy
            // shares neither; null ones stay null. They are set as fields, so no notification
            // fires on the copy.
            var copy = (BaseRemCurveData) base.Clone();

            if (m_conditions != null)
                copy.m_conditions = (RemCurveConditions) m_conditions.Clone();

            if (m_calConditions != null)
                copy.m_calConditions = (RemCalibrationConditions)m_calConditions.Clone();

            return copy;
        }

        #endregion
    }

    #endregion

    #region [RemCurveData]

    public class RemCurveData : BaseRemCurveData, IRemSII
    {
        #region [FIELDS]

        protected ProbePoint[] m_points;

        private double? m_sii;

        #endregion

        #region [METHODS]

        /// <summary>
        /// A different array goes through the Points setter. The same array, possibly edited in
        /// place, would look unchanged to SetProperty, so the change is raised explicitly instead.
        /// </summary>
        public void SetPoints(ProbePoint[] points)
        {
            if (m_points != points)
            {
                Points = points;
                return;
            }

            NotifyPointsUpdated();
        }

        /// <summary>
        /// Converts gain points into probe points. Null clears existing points and notifies. Equal
        /// lengths overwrite the current array in place, with Input 0 and Output set to the gain,
        /// and then notify because the reference is unchanged; three points and gains 5, 7 and 9
        /// leave the same array with outputs 5, 7 and 9. Otherwise a new array is built with
        /// ProbePoint's GainPoint constructor and assigned through the setter.
        /// </summary>
        public void SetPoints(GainPoint[] points)
        {
            if(points == null)
            {
                if(Points != null)
                {
                    Points = null;
                    NotifyPointsUpdated();
                }
                return;
            }

            if(Points != null && Points.Length == points.Length)
            {
                for (int i = 0; i < points.Length; i++)
                {
                    Points[i].Input = 0;
                    Points[i].Output = points[i].Gain;
                }

                NotifyPointsUpdated();
            }
            else
                Points = points.Select(p => new ProbePoint(ref p)).ToArray();
        }

        #endregion
        #region [PROPERTIES]

        /// <summary>
        /// Virtual, so a derived class can change storage. The literal name must match the one
        /// NotifyPointsUpdated raises.
        /// </summary>
        public virtual ProbePoint[] Points
        {
            get { return m_points; }
            set { SetProperty(value, ref m_points, "Points"); }
        }

        public void NotifyPointsUpdated()
        {
            OnPropertyChanged("Points");
        }

        /// <summary>
        /// Returns null for a null or empty array. Otherwise it returns a new array holding one
        /// GainPoint per probe point in the same order, each built from its ProbePoint.
        /// </summary>
        public GainPoint[] CalcGain()
        {
            if (Points == null ||  Points.Length == 0)
                return null;

            var gainPoints = new GainPoint[Points.Length];

            for(int i=0;i<gainPoints.Length;i++)
                gainPoints[i] = new GainPoint(ref Points[i]);

            return gainPoints;
        }

        /// <summary>
        /// Plain auto-property with no change notification. Clone copies the reference, so the
        /// original and the copy share one target.
        /// </summary>
        public RemTargetData TargetData { get; set; }

        [JsonConverter(typeof(global::Common.Interfaces.JsonConverters.NumberPrecisionConverter),4)]
        public double? SII
        {
            get
            {
                return m_sii;
            }
            set
            {
                SetProperty(value, ref m_sii, "SII");
            }
        }

        #endregion

        #region [Clone]

        public override object Clone()
        {
            var copy = (RemCurveData)base.Clone();

            // Each point is rebuilt with ProbePoint's copy constructor into a new array, so
            // in-place edits on the copy leave the original's points unchanged. The array is
            // assigned through the Points setter.
            if(m_points != null)
            {
                copy.Points = new ProbePoint[m_points.Length];

                for (int i = 0; i < m_points.Length; i++)
                    copy.Points[i] = new ProbePoint(ref m_points[i]);

            }

            copy.TargetData = TargetData;

            return copy;
        }

        #endregion
    }
    #endregion

    #region [RemTargetData]

    /// <summary>
    /// Prescription target attached to a REM curve: a prescription type or name, a fitting curve
    /// type, and lists of target gain points keyed by an integer.
    /// </summary>
    public class RemTargetData
    {
        public FittingPrescriptionType PrescriptionType { get; set; }
        public string PrescriptionName { get; set; }

        /// <summary>
        /// A set name wins, even an empty one. Otherwise the enum is shown through ToLocalString
        /// when userFriendly is true, or else as its plain name.
        /// </summary>
        public string GetName(bool userFriendly = false)
        {
            if (PrescriptionName != null)
                return PrescriptionName;

            if (userFriendly)
                return PrescriptionType.ToLocalString();

            return PrescriptionType.ToString();
        }

        public FittingCurveType FittingType { get; set; }

        public IDictionary<int, IList<GainPoint>> Targets { get; set; }

        /// <summary>
        /// Keys strictly less than 10 from level qualify, nearest first: keys 50, 65 and 80 with
        /// level 60 give 65, since 50 is exactly 10 away. With no match the result is a pair with
        /// key 0 and a null list, not null; only a null Targets gives null.
        /// </summary>
        public KeyValuePair<int, IList<GainPoint>>? FindClosest(double level)
        {
            return Targets?.Where(t => Math.Abs(level - t.Key) < 10)
                           .OrderBy(t => Math.Abs(level - t.Key))
                           .FirstOrDefault();
        }
    }

    #endregion
}
