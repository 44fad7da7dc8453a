using Common.Interfaces.Hardware;
using System;
using System.Runtime.InteropServices;

namespace Hardware.CommonHardware
{
    /// <summary>
    /// Rest of BaseMixerLine.
    /// </summary>
    public abstract partial class BaseMixerLine
    {
        /// <summary>
        /// True when any input is routed to this output and not muted.
        /// </summary>
        public virtual bool HaveSignal
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                foreach (InputPinType inputType in m_inputTypes)
                {
                    if (!IsInputMuted(inputType))
                    {
                        GC.KeepAlive(this);
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Writes the row of the line: per input the full mixer value damped by the line's and the
        /// input's damping (dB), 0 for an input that is muted or not routed; one short per input, at
        /// the input's index.
        /// </summary>
        public unsafe void Update()
        {
            short* row = stackalloc short[Count];
            foreach (InputPinType inputType in m_inputTypes)
            {
                int level = 0;
                if (!IsInputMuted(inputType))
                {
                    double damping = m_internalDamping + m_externalDampings[inputType];
                    level = (int)Math.Min(MaxMixerValue, Math.Round(MaxMixerValue * Math.Pow(10.0, -damping / 20.0)));
                }
                m_mixerLevels[inputType] = level;
                row[InputIndex(inputType)] = (short)level;
            }
            Write((byte*)row, (uint)(Count * sizeof(short)));
            m_needUpdate = false;
        }
    }
}
