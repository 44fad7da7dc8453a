/*
 * Event payload that pairs a command of the device-specific command type with its measured
 * round-trip time; the constructor sets both once and callers only read them.
 */
using System;

namespace Peldador.Gen2.Core.EventArgTypes
{
    /// <summary>
    /// Round-trip time of one command.
    /// </summary>
    public class RTTDataAvailableEventArgs<TCommandType> : EventArgs
    {
        public TCommandType Command { get; private set; }

        public long RTT { get; private set; }

        public RTTDataAvailableEventArgs(TCommandType command, long rtt)
        {
            Command = command;
            RTT = rtt;
        }
    }
}
