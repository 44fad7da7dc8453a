using System;
using System.Collections.ObjectModel;

namespace Peldador.Gen2.PortableMEA.Exams
{
    /// <summary>
    /// An acoustic reflex exam: one trace per ear, stimulus frequency and intensity.
    /// </summary>
    public class Reflex
    {
        public DateTime ExamDate { get; internal set; }

        public ReadOnlyCollection<ReflexTrace> Traces { get; internal set; }
    }

    public class ReflexTrace
    {
        public ReflexParameters Parameters { get; internal set; }

        public ReadOnlyCollection<ReflexPoint> Points { get; internal set; }
    }

    /// <summary>
    /// One sample of the reflex response, admittance in thousandths of a ml; samples are
    /// <see cref="ReflexParameters.SamplingStep" /> apart.
    /// </summary>
    public class ReflexPoint
    {
        public double AdmittanceModule { get; internal set; }
    }
}
