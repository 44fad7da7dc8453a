using System;
using System.Collections.Generic;

using Common.Interfaces.Hardware;
using Hardware.CommonHardware;

namespace Hardware.ONEHardware
{
    /// <summary>
    /// Mixer line of the ONE for one output pin; its writes go through a CModeSwitch pointer that
    /// is not owned here and must outlive this line.
    /// </summary>
    internal unsafe class ONEMixerLine : BaseMixerLine
    {
        private CModeSwitch* m_modeSwitch;

        public ONEMixerLine(CModeSwitch* modeSwitch, OutputPinType outputType, List<InputPinType> inputTypes) : base(outputType, inputTypes)
        {
            m_modeSwitch = modeSwitch;
        }

        /// <summary>
        /// The input's index in the row of the line; a pin that is no input of the mixer throws.
        /// </summary>
        protected override int InputIndex(InputPinType inputType)
        {
            int index = Array.IndexOf(ONE.s_inputPins, inputType);
            if (index < 0)
            {
                throw new ArgumentException("InputPinType unknown");
            }
            return index;
        }

        protected override int OutputIndex()
        {
            return Array.IndexOf(ONE.s_outputPins, m_outputType);
        }

        /// <summary>
        /// Sends the row with command 0x34, addressed by this line's output index and a count of 1.
        /// </summary>
        protected override void Write(byte* data, uint size)
        {
            ((CHidSwitch*)m_modeSwitch)->WriteCommand(0x34, (ushort)OutputIndex(), 1, data, (int)size, false);
            GC.KeepAlive(this);
        }
    }
}
