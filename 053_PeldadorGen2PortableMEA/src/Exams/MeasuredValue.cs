namespace Peldador.Gen2.PortableMEA.Exams
{
    /// <summary>
    /// A value read from an exam, with whether the device found it within its measuring range.
    /// </summary>
    public class MeasuredValue
    {
        public double Value { get; private set; }

        public Range Range { get; private set; }

        public bool IsValid
        {
            get { return Range == Range.InRange; }
        }

        public MeasuredValue(double value, Range range)
        {
            Value = value;
            Range = range;
        }
    }
}
