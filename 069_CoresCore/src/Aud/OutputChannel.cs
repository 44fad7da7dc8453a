using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;

namespace Cores.Core.Aud
{
    /// <summary>
    /// One transducer on one output of the audiometer, routed to one earside. Two output channels
    /// are equal when output, earside and transducer are.
    /// </summary>
    public class OutputChannel : IOutputChannel
    {
        public OutputChannel(OutputType outputType, ITransducer transducer, Earside earside)
        {
            OutputType = outputType;
            Transducer = transducer;
            Earside = earside;
        }

        public Earside Earside { get; }

        public OutputType OutputType { get; }

        public ITransducer Transducer { get; }

        public object Clone() => MemberwiseClone();

        public bool Equals(IOutputChannel other) =>
            other != null && OutputType == other.OutputType && Earside == other.Earside && Equals(Transducer, other.Transducer);

        public override bool Equals(object obj) => Equals(obj as IOutputChannel);

        public override int GetHashCode() => ((int)OutputType * 31 + (int)Earside) * 31 + (Transducer?.GetHashCode() ?? 0);
    }
}
