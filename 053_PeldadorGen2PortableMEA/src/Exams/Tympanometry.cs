using System;
using System.Collections.ObjectModel;

namespace Peldador.Gen2.PortableMEA.Exams
{
    /// <summary>
    /// A tympanometry exam: one trace per ear and probe tone.
    /// </summary>
    public class Tympanometry
    {
        public DateTime ExamDate { get; internal set; }

        public ReadOnlyCollection<TympanometryTrace> Traces { get; internal set; }
    }

    public class TympanometryTrace
    {
        public TympanometryParameters Parameters { get; internal set; }

        public ReadOnlyCollection<TympanometryPoint> Points { get; internal set; }
    }

    /// <summary>
    /// One sample of the pressure sweep: pressure in daPa and admittance in thousandths of a ml.
    /// </summary>
    public class TympanometryPoint
    {
        public int Pressure { get; internal set; }

        public double AdmittanceModule { get; internal set; }
    }
}
