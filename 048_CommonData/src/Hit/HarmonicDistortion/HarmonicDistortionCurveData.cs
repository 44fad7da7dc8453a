/*
 * Harmonic-distortion curve at a single test frequency and level: probe points from
 * HitProbeCurveData plus the frequency, the level and a Thd value.
 */
using Common.Data.Hit.Common;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace Common.Data.Hit.HarmonicDistortion
{
    public class HarmonicDistortionCurveData : HitProbeCurveData
    {
        #region [FIELDS]

        /// <summary>
        /// Separate from Conditions.Frequency and Conditions.Level; nothing here keeps the two in
        /// step.
        /// </summary>
        private int m_frequency;
        private double m_level;
        private double m_thd;

        #endregion

        #region [CON- /DESTRUCTION]

        public HarmonicDistortionCurveData()
        { 
        }

        /// <summary>
        /// The points come third among the parameters. The fields are assigned directly, so
        /// construction raises no change notifications.
        /// </summary>
        public HarmonicDistortionCurveData(int frequency, double level, ProbePoint[] points, double thd)
                : base(points)
        {
            m_frequency = frequency;
            m_level = level;
            m_thd = thd;            
        }

        #endregion

        #region [PROPERTIES]

        #region [IHitHarmonicDistortionCurveData]
        
        public int Frequency 
        { 
            get { return m_frequency; }
            set { SetProperty(value, ref m_frequency, nameof(Frequency)); }
        }

        public double Level 
        { 
            get {  return m_level; }
            set { SetProperty(value, ref m_level, nameof(Level)); }
        }

        public double Thd
        {
            get { return m_thd; }
            set { SetProperty(value, ref m_thd, nameof(Thd)); }
        }

        #endregion

        #endregion
    }
}
