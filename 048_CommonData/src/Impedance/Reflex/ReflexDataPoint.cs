/*
 * Stores one reflex sample of time, impedance and phase. The constructors write the fields
 * directly, and the two-argument one leaves Phase at 0; later changes go through SetProperty.
 */
using Common.Data.Helpers;

namespace Common.Data.Impedance.Reflex
{
    public class ReflexDataPoint : ObservableData
    {
        private int m_time;
        private double m_impedance;
        private double m_phase;

        public ReflexDataPoint()
        {
        }

        public ReflexDataPoint(int time, double impedance, double phase)
        {
            m_time = time;
            m_impedance = impedance;
            m_phase = phase;
        }

        public ReflexDataPoint(int time, double impedance)
        {
            m_time = time;
            m_impedance = impedance;
        }

        public int Time
        {
            get { return m_time; }
            set { SetProperty(value, ref m_time); }
        }

        public double Impedance
        {
            get { return m_impedance; }
            set { SetProperty(value, ref m_impedance); }
        }

        public double Phase
        {
            get { return m_phase; }
            set { SetProperty(value, ref m_phase); }
        }

        public override string ToString()
        {
            // Impedance and Phase print with two decimals, Time as a plain integer.
            return $"Time: {Time}, Impedance: {Impedance:N2}, Phase: {Phase:N2}";
        }
    }
}
