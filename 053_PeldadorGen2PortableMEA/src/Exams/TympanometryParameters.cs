namespace Peldador.Gen2.PortableMEA.Exams
{
    /// <summary>
    /// Settings and results of a tympanometry trace. Admittances are in thousandths of a ml,
    /// pressures and the width in daPa.
    /// </summary>
    public class TympanometryParameters
    {
        public Side Side { get; internal set; }

        public int ProbeFrequency { get; internal set; }

        /// <summary>
        /// Ear canal volume.
        /// </summary>
        public MeasuredValue ECV { get; internal set; }

        public MeasuredValue AdmittancePeak { get; internal set; }

        public MeasuredValue PressurePeak { get; internal set; }

        public MeasuredValue TympanometryWidth { get; internal set; }
    }
}
