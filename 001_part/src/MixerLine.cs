/*
 * Holds the routing state of one mixer output: a dampning and a mute flag for each input it was
 * built with, plus one internal dampning. Each setter stores a value only when it differs from the
 * current one, and then raises a dirty flag that NeedUpdate exposes and lets outside code reset.
 * An input counts as routed when its dampning is below CXmlMixerDisc.DAMPNING_NOT_ROUTED. Every
 * input starts at that value, and ClearExternalDampnings returns all inputs to it.
 */
using System;
using System.Collections.Generic;

using Common.Interfaces.Hardware;

using AlteVo.Module.AudioProcessing;

class MixerLine
    {
        private bool m_needsUpdate;

        private double m_internalDampning;

        private Dictionary<InputPinType, double> m_externalDampnings;

        private Dictionary<InputPinType, bool> m_isSignalMuted;

        private OutputPinType m_outputType;

        private unsafe CModeSwitch* m_modeSwitch;

        private List<InputPinType> m_inputTypes;

        /// <summary>
        /// Maps each input type to an even index from 0 to 16. Several pairs share one index, such
        /// as EXT and PA_INT at 0, or AMRX and HF at 2. Any other enum value throws
        /// ArgumentException.
        /// </summary>
        private int InputIndex(InputPinType inputType)
        {
            switch (inputType)
            {
                case InputPinType.AM1:
                    return 6;
                case InputPinType.AM2:
                    return 8;
                case InputPinType.AMPXHF:
                    return 4;
                case InputPinType.AMRX:
                    return 2;
                case InputPinType.EXT:
                    return 0;
                case InputPinType.HF:
                    return 2;
                case InputPinType.HFRX:
                    return 4;
                case InputPinType.MAIN_BF:
                    return 14;
                case InputPinType.MAIN_RF:
                    return 12;
                case InputPinType.MAIN_VF:
                    return 10;
                case InputPinType.MAIN_WF:
                    return 10;
                case InputPinType.MAIN_XF:
                    return 12;
                case InputPinType.Mic1:
                    return 16;
                case InputPinType.Mic2:
                    return 16;
                case InputPinType.PA_INT:
                    return 0;
                case InputPinType.SAT:
                    return 14;
            }

            throw new ArgumentException("InputPinType unknown");
        }

        /// <summary>
        /// Every listed input starts unrouted and unmuted, and the dirty flag starts raised. The
        /// list is kept by reference, and a duplicate entry makes Dictionary.Add throw.
        /// </summary>
        public unsafe MixerLine(OutputPinType outputType, CModeSwitch* modeSwitch, List<InputPinType> inputs)
        {
            m_outputType = outputType;

            m_modeSwitch = modeSwitch;

            m_needsUpdate = true;

            m_externalDampnings = new Dictionary<InputPinType, double>();
            m_isSignalMuted = new Dictionary<InputPinType, bool>();

            m_inputTypes = inputs;

            foreach (InputPinType inputType in inputs)
            {
                m_externalDampnings.Add(inputType, CXmlMixerDisc.DAMPNING_NOT_ROUTED);
                m_isSignalMuted.Add(inputType, false);
            }
        }

        /// <summary>
        /// Compares exactly, so any different value raises the flag. The field starts at 0, so a
        /// first call with 0 changes nothing.
        /// </summary>
        public void SetInternalDampning(double dampning)
        {
            if (dampning != m_internalDampning)
            {
                m_internalDampning = dampning;
                m_needsUpdate = true;
            }
        }

        /// <summary>
        /// Changes within 0.000001 are ignored: setting 3.0000005 over 3.0 leaves both value and
        /// flag unchanged. An input not given to the constructor throws KeyNotFoundException from
        /// the indexer.
        /// </summary>
        public void SetExternalDampning(InputPinType inputType, double dampning)
        {
            if (Math.Abs(dampning - m_externalDampnings[inputType]) > 0.000001)
            {
                m_externalDampnings[inputType] = dampning;
                m_needsUpdate = true;
            }
        }

        /// <summary>
        /// Goes through SetExternalDampning, so the flag rises only if some input held a different
        /// value.
        /// </summary>
        public void ClearExternalDampnings()
        {
            foreach (InputPinType inputType in m_inputTypes)
            {
                SetExternalDampning(inputType, CXmlMixerDisc.DAMPNING_NOT_ROUTED);
            }
        }

        /// <summary>
        /// Unknown inputs return false instead of throwing.
        /// </summary>
        public bool IsRoutedTo(InputPinType inputType)
        {
            double dampning;
            if (m_externalDampnings.TryGetValue(inputType, out dampning))
            {
                if (dampning < CXmlMixerDisc.DAMPNING_NOT_ROUTED)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false when the line has no inputs.
        /// </summary>
        public bool IsRoutedToAny()
        {
            foreach (double dampning in m_externalDampnings.Values)
            {
                if (dampning < CXmlMixerDisc.DAMPNING_NOT_ROUTED)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true only when the stored state changed. Unknown inputs and repeated requests
        /// return false and leave the flag as it is.
        /// </summary>
        public bool MuteSignal(InputPinType inputType, bool mute)
        {
            if (!m_isSignalMuted.ContainsKey(inputType))
            {
                return false;
            }

            if (m_isSignalMuted[inputType] == mute)
            {
                return false;
            }
            m_isSignalMuted[inputType] = mute;
            m_needsUpdate = true;
            return true;
        }

        public OutputPinType OutputType { get { return m_outputType; } }

        public bool NeedUpdate { get { return m_needsUpdate; } set { m_needsUpdate = value; } }
    }
