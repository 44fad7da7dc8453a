/*
 * Equivalent-input-noise curve: the probe points held by HitProbeCurveData plus two scalar
 * results, EquivNoise and Hfa50.
 */
using Common.Data.Hit.Common;
using Common.Interfaces.Core.Common;
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace Common.Data.Hit.EquivInputNoise
{
    public class EquivInputNoiseCurveData : HitProbeCurveData
    {
        #region [FIELDS]

        private double m_equivNoise;
        private double m_hfa50;

        #endregion

        #region [CON- /DESTRUCTION]

        public EquivInputNoiseCurveData()
        { 
        }

        /// <summary>
        /// Unlike the frequency-response and distortion constructors, this one assigns through the
        /// property setters, so change notifications are raised during construction.
        /// </summary>
        public EquivInputNoiseCurveData(ProbePoint[] points, double ein, double hfa50)
            :base(points)
        {
            EquivNoise = ein;
            Hfa50 = hfa50;
        }

        #endregion

        #region [PROPERTIES]

        #region [IHitEquivInputNoiseCurveData]

        
        public double EquivNoise 
        {
            get { return m_equivNoise; }
            set { SetProperty(value, ref m_equivNoise, nameof(EquivNoise)); } 
        }

        
        public double Hfa50 
        {
            get { return m_hfa50; }
            set { SetProperty(value, ref m_hfa50, nameof(Hfa50)); }
        }  

        #endregion

        #endregion
    }
}
