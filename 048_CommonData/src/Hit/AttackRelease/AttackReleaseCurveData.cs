/*
 * Holds an attack-and-release measurement curve as two point lists, one for the attack phase and
 * one for the release phase, together with scalar timing values, a frequency and a level step.
 * Each settable value raises a change notification through SetProperty. The two resolution
 * properties take the time spacing of each list from its first two points. Clone starts from a
 * CloneHelper copy and then gives the copy its own point lists and its own conditions object.
 */
using Common.Data.Hit.Common;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Common.Data.Hit.AttackRelease
{
    public class AttackReleaseCurveData : BaseHitCurveData
    {
        #region [INTERNAL FIELDS]

        /// <summary>
        /// Both lists start empty rather than null. The setters still accept null, which the
        /// resolution properties and Clone handle through the null-conditional operator.
        /// </summary>
        private IList<AttackReleasePoint> m_attackPoints = new List<AttackReleasePoint>();
        private IList<AttackReleasePoint> m_releasePoints = new List<AttackReleasePoint>();

        #endregion


        private int m_frequency;
        private double m_attackStartTime;
        private double m_releaseStartTime;
        private double m_attackTime;
        private double m_releaseTime;
        private double m_levelStep;

        public int Frequency 
        { 
            get { return m_frequency; }
            set { SetProperty(value, ref m_frequency, nameof(Frequency)); }
        }

        /// <summary>
        /// Marked CloneIgnore; Clone gives the copy a list of its own explicitly.
        /// </summary>
        [CloneIgnore]
        public IList<AttackReleasePoint> AttackPoints 
        {
            get { return m_attackPoints; }
            set { SetProperty(value, ref m_attackPoints, nameof(AttackPoints)); }
        }

        [CloneIgnore]
        public IList<AttackReleasePoint> ReleasePoints 
        { 
            get { return m_releasePoints; }
            set { SetProperty(value, ref m_releasePoints, nameof(ReleasePoints)); }
        }        

        public double LevelStep 
        {
            get { return m_levelStep; }
            set { SetProperty(value, ref m_levelStep, nameof(LevelStep)); }
        }

        public double AttackStartTime 
        { 
            get { return m_attackStartTime; }
            set { SetProperty(value, ref m_attackStartTime, nameof(AttackStartTime)); }
        }

        public double AttackTime 
        { 
            get { return m_attackTime; }
            set { SetProperty(value, ref m_attackTime, nameof(AttackTime)); }
        }

        public double ReleaseTime 
        { 
            get { return m_releaseTime; }
            set { SetProperty(value, ref m_releaseTime, nameof(ReleaseTime)); }
        }

        public double ReleaseStartTime
        { 
            get { return m_releaseStartTime; }
            set { SetProperty(value, ref m_releaseStartTime, nameof(ReleaseStartTime)); }
        }

        /// <summary>
        /// Time gap between the first two attack points, so times 0, 0.5 and 1.0 give 0.5. More
        /// than two points are required: a null list, or one with at most two points, yields 1.
        /// </summary>
        public double AttackResolution
        {
            get
            {
                if (m_attackPoints?.Count > 2)
                    return (m_attackPoints[1].Time - m_attackPoints[0].Time);

                return 1;
            }
        }

        /// <summary>
        /// Same rule as AttackResolution, applied to the release points.
        /// </summary>
        public double ReleaseResolution 
        {
            get
            {
                if (m_releasePoints?.Count > 2)
                    return (m_releasePoints[1].Time - m_releasePoints[0].Time);

                return 1;
            }
        }

        /// <summary>
        /// Does not call base.Clone, so it repeats the conditions copy itself. ToList gives the
        /// copy new lists, so adding or removing points on one curve leaves the other's lists
        /// unchanged; a null list stays null.
        /// </summary>
        public override object Clone()
        {
            var copy = (AttackReleaseCurveData)CloneHelper.CloneObject(this);

            copy.AttackPoints = AttackPoints?.ToList();
            copy.ReleasePoints = ReleasePoints?.ToList();

            // Assigned to the field, so the copy raises no Conditions or Description change
            // notification here.
            if(m_conditions != null)
                copy.m_conditions = (HitDataConditions) m_conditions.Clone();

            return copy;
        }
    }
}
