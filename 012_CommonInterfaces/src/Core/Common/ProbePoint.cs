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

        /// <summary>The levels of <paramref name="point"/> at another frequency.</summary>
        public ProbePoint(int frequency, ref ProbePoint point)
            : this(frequency, point.Input, point.Output)
        {
        }

        /// <summary>A gain as a point with input 0 and the gain as output.</summary>
        public ProbePoint(ref GainPoint point)
            : this(point.Frequency, 0, point.Gain)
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

        /// <summary>The value selected by <paramref name="type"/>.</summary>
        public double GetValue(Type type) => type == Type.Input ? Input : type == Type.Output ? Output : Gain;
    }
}
