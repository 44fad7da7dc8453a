/*
 * Stores one tympanometry sample of pressure, impedance and phase; the two-argument constructor
 * sets phase to 0, and later changes go through SetProperty.
 */
using System;
using Common.Data.Helpers;

namespace Common.Data.Impedance.Tympanometry
{
    public class TympDataPoint : ObservableData
    {
        private double m_pressure;
        private double m_impedance;
        private double m_phase;

        public TympDataPoint()
        {
        }

        public TympDataPoint(double pressure, double impedance)
        {
            m_pressure = pressure;
            m_impedance = impedance;
            m_phase = 0;
        }

        public TympDataPoint(double pressure, double impedance, double phase)
        {
            m_pressure = pressure;
            m_impedance = impedance;
            m_phase = phase;
        }

        public double Pressure
        {
            get { return m_pressure; }
            set { SetProperty(value, ref m_pressure); }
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

        /// <summary>
        /// Treats Impedance and Phase as two orthogonal components and returns the vector length,
        /// e.g. impedance 3 and phase 4 give 5; the signs of the values have no effect.
        /// </summary>
        public double CalcModulus()
        {
            return Math.Sqrt(Math.Pow(m_impedance, 2) + Math.Pow(m_phase, 2));
        }
    }
}
