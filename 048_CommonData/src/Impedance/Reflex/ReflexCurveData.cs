/*
 * Holds one reflex curve: an observable collection of ReflexDataPoint samples plus Level, a
 * ReflexStatus and MaxImpedanceLevel, each assigned through SetProperty.
 * ReflexDataLine.CreateCurve builds curves through the Dispatcher constructor so that a curve uses
 * its line's dispatcher.
 */
using System.Windows.Threading;
using Common.Data.Helpers;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Newtonsoft.Json;

namespace Common.Data.Impedance.Reflex
{
    [JsonObject]
    public class ReflexCurveData : AsyncObservableDataCollection<ReflexDataPoint>, ICurveData
    {
        private int m_level;
        private ReflexStatus m_status;
        private double m_maxImpedanceLevel;

        public ReflexCurveData() { }

        public ReflexCurveData(Dispatcher dispatcher) : base(dispatcher) { }

        public int Level
        {
            get { return m_level; }
            set { SetProperty(value, ref m_level); }
        }

        public ReflexStatus Status
        {
            get { return m_status; }
            set { SetProperty(value, ref m_status); }
        }

        public double MaxImpedanceLevel
        {
            get { return m_maxImpedanceLevel; }
            set { SetProperty(value, ref m_maxImpedanceLevel); }
        }

        public override string ToString()
        {
            // N2 rounds MaxImpedanceLevel to two decimals with group separators in the current
            // culture, e.g. 1234.567 prints as 1,234.57 under an English culture.
            return $"Level: {Level}, Status: {Status}, MaxImpedance: {MaxImpedanceLevel:N2}";
        }
    }
}
