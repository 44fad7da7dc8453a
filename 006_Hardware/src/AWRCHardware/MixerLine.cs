/*
 * Connects one AWRC output pin to the device mixer. Each input pin is mapped to a fixed mixer
 * slot, and the base class's data is sent as command 0x34 at the line's output index, through the
 * mode switch pointer given at construction.
 */
using System;
using System.Collections.Generic;

using Hardware.CommonHardware;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;

namespace Hardware.AWRCHardware
{
    internal class MixerLine : BaseMixerLine
    {
        unsafe private CModeSwitch *m_modeSwitch;

        /// <summary>
        /// Slots run from 0 to 7; any other input pin throws ArgumentException, so a new input type
        /// needs a slot here.
        /// </summary>
        protected override int InputIndex(Common.Interfaces.Hardware.InputPinType inputType)
        {
            switch (inputType)
            {
                case InputPinType.ReferenceMic:
                    return 6;
                case InputPinType.RemLeft:
                    return 7;
                case InputPinType.TalkMicLink:
                    return 1;
                case InputPinType.TalkMicSpeaker:
                    return 0;
                case InputPinType.RemRight:
                    return 2;
                case InputPinType.ExtReference:
                    return 3;
                case InputPinType.ExtLeft:
                    return 4;
                case InputPinType.ExtRight:
                    return 5;
                default:
                    throw new ArgumentException("InputPinType unknown");
            }
        }

        /// <summary>
        /// Sends size bytes from data as a single command addressed by this line's output index.
        /// </summary>
        unsafe protected override void Write(byte* data, uint size)
        {
            CModeSwitch* modeSwitch = this.m_modeSwitch;
            ushort indexInMixer = (ushort) this.OutputIndex();
            NativeMethods.WriteCommand((CHidSwitch*) modeSwitch, 0x34, indexInMixer, 1, data, (int) size, false);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The line's index in the mixer of the device.
        /// </summary>
        protected override int OutputIndex()
        {
            return NativeMethods.GetOutputIndex(this.m_outputType);
        }

        /// <summary>
        /// The mode switch pointer is stored as given and is not freed by this class, so it must
        /// stay valid while the line is used.
        /// </summary>
        unsafe public MixerLine(CModeSwitch *modeSwitch, OutputPinType outputType, List<InputPinType> inputTypes) : base(outputType, inputTypes)
        {
            this.m_modeSwitch = modeSwitch;
        }
    }
}
