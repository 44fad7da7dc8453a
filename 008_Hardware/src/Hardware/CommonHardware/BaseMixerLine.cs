/*
 * Tracks, for one output pin, an external damping, a mute flag and a mixer level for each input,
 * plus one internal damping. A damping below 200.0 means the input is routed to the output; the
 * constructor starts every input at 200.0 and level 0, so at first no input is routed. Each setter
 * raises m_needUpdate only when a value actually changes. Subclasses turn this state into hardware
 * writes through the abstract index and Write members.
 */
using Common.Interfaces.Hardware;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Hardware.CommonHardware
{
    /// <summary>
    /// mixer control class
    /// </summary>
    public abstract partial class BaseMixerLine
    {
        #region protected fields

        /// <summary>
        /// 32767 is the largest 16-bit signed value.
        /// </summary>
        protected int MaxMixerValue;															///<summary>Max mixer level</summary>

        /// <summary>
        /// Keyed by the constructor's inputs; 200.0 or more means not routed.
        /// </summary>
        protected Dictionary<InputPinType, double> m_externalDampings;									///<summary>External dampings</summary>
        protected double m_internalDamping;																///<summary>Internal damping</summary>

        protected Dictionary<InputPinType, bool> m_mutedSignals;										///<summary>Muted signals</summary>
        protected Dictionary<InputPinType, int> m_mixerLevels;											///<summary>Mixer levels</summary>
        protected OutputPinType m_outputType;															///<summary>Output type</summary>
        /// <summary>
        /// The caller's list, stored without copying; dictionary keys are fixed at construction, so
        /// inputs added to the list later have no entries.
        /// </summary>
        protected List<InputPinType> m_inputTypes;														///<summary>Input types</summary>

        /// <summary>
        /// Dirty flag set by every effective change; cleared only through the NeedUpdate setter.
        /// </summary>
        protected bool m_needUpdate;																	///<summary>Status of update</summary>

        #endregion protected fields

        #region Properties

        protected virtual int Count
        {
            get
            {
                int count = m_inputTypes.Count;
                GC.KeepAlive(this);
                return count;
            }
        }

        #endregion Properties

        #region Public functions

        #region Constructors and destructor

        /// <summary>
        /// A duplicate input type makes Dictionary.Add throw ArgumentException. m_needUpdate starts
        /// true so the initial state is written out once.
        /// </summary>
        public BaseMixerLine(OutputPinType outputType, List<InputPinType> inputTypes)
        {
            MaxMixerValue = 32767;
            m_outputType = outputType;
            m_externalDampings = new Dictionary<InputPinType, double>();
            m_mutedSignals = new Dictionary<InputPinType, bool>();
            m_mixerLevels = new Dictionary<InputPinType, int>();
            m_inputTypes = inputTypes;
            foreach (InputPinType inputType in inputTypes)
            {
                m_externalDampings.Add(inputType, 200.0);
                m_mixerLevels.Add(inputType, 0);
                m_mutedSignals.Add(inputType, false);
            }
            m_needUpdate = true;
        }

        #endregion Constructors and destructor

        public virtual void SetInternalDamping(double damping)
        {
            // Compares exactly, unlike SetExternalDamping.
            if (damping != m_internalDamping)
            {
                m_internalDamping = damping;
                m_needUpdate = true;
            }
        }

        public virtual void SetExternalDamping(InputPinType inputType, double damping)
        {
            // Changes within 1e-6 are ignored: 10.0000005 against 10.0 leaves the flag alone. An
            // input not given to the constructor throws KeyNotFoundException.
            if (Math.Abs(damping - m_externalDampings[inputType]) > 1e-6)
            {
                m_externalDampings[inputType] = damping;
                m_needUpdate = true;
            }
        }

        public virtual void MuteExternalDampings()
        {
            // Unroutes every input; the dirty flag is raised only by inputs not already at 200.0.
            foreach (var inputType in m_inputTypes)
            {
                SetExternalDamping(inputType, 200.0);
            }
        }

        /// <summary>
		/// Mute or unmute an input
		/// </summary>
		/// <param name="inputType">Input pin type</param>
		/// <param name="mute">Mute state</param>
		/// <returns>True if the state changed</returns>
		[return: MarshalAs(UnmanagedType.U1)]
        public bool MuteInput(InputPinType inputType, [MarshalAs(UnmanagedType.U1)] bool mute)
        {
            // Unknown inputs and unchanged states return false and leave the dirty flag alone.
            if (!m_mutedSignals.ContainsKey(inputType))
            {
                GC.KeepAlive(this);
                return false;
            }
            if (m_mutedSignals[inputType] == mute)
            {
                GC.KeepAlive(this);
                return false;
            }
            m_mutedSignals[inputType] = mute;
            m_needUpdate = true;
            return true;
        }

        /// <summary>
        /// Check input pin type muted or not
        /// </summary>
        /// <param name="inputType">Input pin type</param>
        /// <returns>muted state</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsInputMuted(InputPinType inputType)
        {
            bool result;
            double damping;
            // An input that is not routed (damping 200.0 or more, or unknown) counts as muted
            // whatever its flag; a routed input reports its flag. Damping 150.0 with flag false
            // gives false; damping 200.0 gives true.
            if (m_externalDampings.TryGetValue(inputType, out damping))
            {
                result = damping < 200.0;
            }
            else
            {
                result = false;
            }
            GC.KeepAlive(this);
            if (!result)
                return true;
            if (!m_mutedSignals.ContainsKey(inputType))
            {
                GC.KeepAlive(this);
                return false;
            }
            bool muted = m_mutedSignals[inputType];
            GC.KeepAlive(this);
            return muted;
        }

        /// <summary>
        /// whether existing any signal
        /// </summary>
        public virtual bool HaveActualSignal
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // True as soon as any input has a non-zero level; all levels start at 0.
                foreach (var item in m_mixerLevels)
                {
                    if (item.Value != 0)
                    {
                        GC.KeepAlive(this);
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Is the input routed to this output?
        /// </summary>
        /// <returns>Operation state</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsRoutedTo(InputPinType inputType)
        {
            bool result;
            double value;
            // Unknown inputs count as not routed.
            if(m_externalDampings.TryGetValue(inputType, out value))
            {
                result = value < 200.0;
            }
            else
            {
                result = false;
            }
            GC.KeepAlive(this);
            return result;
        }

        public bool IsRoutedToAny
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                foreach (var val in m_externalDampings.Values)
                {
                    if (val < 200.0)
                    {
                        GC.KeepAlive(this);
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Subclasses map input types and this output to hardware indices; OutputIndex appears in
        /// ToString.
        /// </summary>
        protected abstract int InputIndex(InputPinType inputType);

        protected abstract int OutputIndex();

        /// <summary>
        /// Subclasses send a raw buffer of size bytes to the hardware.
        /// </summary>
        protected abstract unsafe void Write(byte* data, uint size);

        public OutputPinType OutputType => m_outputType;

        public bool NeedUpdate
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_needUpdate; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { m_needUpdate = value; }
        }

        public override string ToString()
        {
            // Levels are joined as key-value pairs, each formatted like "[Key, Value]".
            var result = String.Format("{0}[{1}], RoutedToAny: {2}, HaveSignal: {3}({4}), ({5})",
                    ((OutputPinType)m_outputType).ToString(),
                    OutputIndex(),
                    IsRoutedToAny,
                    HaveSignal,
                    HaveActualSignal,
                    String.Join(", ", m_mixerLevels)
                   );
            GC.KeepAlive(this);
            return result;
        }
        #endregion Public functions
    } // end of BaseMixerLine class
}
