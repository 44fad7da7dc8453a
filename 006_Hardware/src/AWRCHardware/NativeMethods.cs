using System;
using Common.Interfaces.Hardware;

namespace Hardware.AWRCHardware
{
    /// <summary>
    /// Helpers of the AWRC over the device layer: the lines of its mixer, the bit of a line in the
    /// envelope, routing and AC-out switch registers, and the writes of commands and of the product
    /// signature.
    /// </summary>
    internal static unsafe class NativeMethods
    {
        /// <summary>
        /// The output lines of the mixer, in the order of their index; bit n of a register is line n.
        /// </summary>
        internal static readonly OutputPinType[] OutputPins =
        {
            OutputPinType.Mic | OutputPinType.Left,
            OutputPinType.Mic | OutputPinType.Right,
            OutputPinType.REM | OutputPinType.Left,
            OutputPinType.REM | OutputPinType.Right,
            OutputPinType.TalkMic,
            OutputPinType.MicTransmit | OutputPinType.Left,
            OutputPinType.MicTransmit | OutputPinType.Right,
            OutputPinType.MicPlayback | OutputPinType.Left,
            OutputPinType.MicPlayback | OutputPinType.Right,
        };

        /// <summary>
        /// Index of the pin's line in the mixer; -1 when the AWRC has no such line.
        /// </summary>
        internal static int GetOutputIndex(OutputPinType outputType)
        {
            return Array.IndexOf(OutputPins, outputType);
        }

        internal static int GetEnvelopeBit(OutputPinType outputType)
        {
            return GetLineBit(outputType);
        }

        internal static int GetRoutingBit(OutputPinType outputType)
        {
            return GetLineBit(outputType);
        }

        internal static int GetAcOutSwitchBit(OutputPinType outputType)
        {
            return GetLineBit(outputType);
        }

        /// <summary>
        /// A pin without a line has no bit (0).
        /// </summary>
        private static int GetLineBit(OutputPinType outputType)
        {
            int index = GetOutputIndex(outputType);
            return index < 0 ? 0 : 1 << index;
        }

        internal static bool WriteCommand(CHidSwitch* hidSwitch, byte command, ushort index, ushort count, byte* data, int size, bool wait)
        {
            return hidSwitch != null && hidSwitch->WriteCommand(command, index, count, data, size, wait);
        }

        /// <summary>
        /// The signature can be written only in production mode, which is entered first.
        /// </summary>
        internal static bool WriteProductSignature(CModeSwitch* modeSwitch, CProductSignature* signature)
        {
            return modeSwitch != null && modeSwitch->EnterProdMode(signature) && modeSwitch->WriteSignature(signature);
        }
    }
}
