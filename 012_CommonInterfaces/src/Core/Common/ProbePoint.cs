namespace Common.Interfaces.Core.Common
{
    /// <summary>
    /// A measured point: the input and output level at a frequency; Gain is output minus input.
    /// </summary>
    public struct ProbePoint : IProbePoint
    {
        /// <summary>Selects one of the values of a point.</summary>
        public enum Type
        {
            Input,
            Output,
            Gain,
        }

        public ProbePoint(int frequency, double input, double output)
        {
            Frequency = frequency;
            Input = input;
            Output = output;
        }

        public ProbePoint(ref ProbePoint point)
            : this(point.Frequency, point.Input, point.Output)
        {
        }

        /// <summary>Frequency [Hz]</summary>
        public int Frequency { get; set; }

        /// <summary>Input level [dB]</summary>
        public double Input { get; set; }

        /// <summary>Output level [dB]</summary>
        public double Output { get; set; }

        /// <summary>Gain [dB]</summary>
        public double Gain => Output - Input;
    }
}
