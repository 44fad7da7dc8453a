using System;
using System.Collections.Generic;

using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.Core.RemHit;
using Hardware.CommonHardware;

namespace Hardware.ONEHardware
{
    /// <summary>
    /// Rest of ONE: the session with the device, opening, the input pins, the mixer lines and the
    /// registers behind them (envelopes, routings, switches, attenuators, LED), and the Bluetooth
    /// headset.
    /// </summary>
    public unsafe partial class ONE
    {
        /// <summary>
        /// Envelope mask that opens every line of the mixer.
        /// </summary>
        internal enum Envelopes
        {
            DEFAULT_MASK = (1 << 9) - 1,
        }

        // Registers of the device, numbered as on the AWRC; the mixer (0x34) is written by ONEMixerLine.
        private const byte EnvelopesCommand = 0x30;
        private const byte RoutingsCommand = 0x31;
        private const byte AcSwitchesCommand = 0x32;
        private const byte AcOutSwitchesCommand = 0x33;
        private const byte AcAttenuatorsCommand = 0x35;
        private const byte BcRoutingCommand = 0x36;
        private const byte LedCommand = 0x37;

        /// <summary>
        /// The output lines of the mixer, in the order of their index; bit n of the envelopes is line n.
        /// </summary>
        internal static readonly OutputPinType[] s_outputPins =
        {
            OutputPinType.AC1 | OutputPinType.Left,
            OutputPinType.AC1 | OutputPinType.Right,
            OutputPinType.Recorders | OutputPinType.Left,
            OutputPinType.Recorders | OutputPinType.Right,
            OutputPinType.FF | OutputPinType.Left,
            OutputPinType.FF | OutputPinType.Right,
            OutputPinType.BC | OutputPinType.Left,
            OutputPinType.BC | OutputPinType.Right,
            OutputPinType.Volume,
        };

        /// <summary>
        /// The inputs of every mixer line, in the order of their index in a line.
        /// </summary>
        internal static readonly InputPinType[] s_inputPins =
        {
            InputPinType.Usb1, InputPinType.Usb2, InputPinType.Mic1, InputPinType.Mic2,
            InputPinType.MasterVolume, InputPinType.MasterVolumeTalkback, InputPinType.SoundField, InputPinType.SoundFieldAux,
        };

        internal Dictionary<OutputPinType, ONEMixerLine> m_mixerLines = new Dictionary<OutputPinType, ONEMixerLine>();
        internal Dictionary<OutputPinType, double> m_levels = new Dictionary<OutputPinType, double>();
        internal Dictionary<InputPinType, double> m_vuLevels;
        internal IAudHeadsetStateMonitor m_audHeadsetStateMonitor;
        internal IAudiometer m_audiometer;
        internal IList<OutputType> m_supportedOutputs;
        internal GainHintType m_probeGainHint;
        internal bool m_useProbeLeds = true;

        internal int m_envelopes;
        internal int m_setEnvelopes;
        // Differs from any mask, so the first update writes the envelopes.
        internal int m_prevEnvelopes = -1;
        internal int m_routings;
        internal int m_acSwitches;
        internal int m_acOutSwitches;
        internal int m_bcRouting;
        // Attenuator of the AC outputs per side (0 left, 1 right).
        internal ushort[] m_acAttenuators = new ushort[2];
        internal LedColors m_ledColor;

        public ONE(IHardware hardware) : base(hardware, ProductType.AUD, ProductType.REM)
        {
            m_supportedOutputs = new List<OutputType> { OutputType.AC1, OutputType.RecordersAc, OutputType.FF, OutputType.BC, OutputType.Volume };
        }

        protected override CBtProductData* CreateBtProductData()
        {
            return CBtProductData.Create(ModeSwitch->m_btCount);
        }

        /// <summary>
        /// The session with the device, created on first use; null when the hardware has no id.
        /// </summary>
        public override CModeSwitch* ModeSwitch
        {
            get
            {
                if (m_modeSwitch == null && m_hardware != null)
                {
                    m_modeSwitch = CreateModeSwitch(m_hardware.Id);
                }
                return m_modeSwitch;
            }
        }

        /// <summary>
        /// The EEPROM and REM calibrations of the open device; the audiometer is created on first use.
        /// </summary>
        public override T GetInterface<T>()
        {
            if (typeof(T) == typeof(IAudiometer))
            {
                return (T)(m_audiometer ?? (m_audiometer = new Cores.Core.Aud.Audiometer(m_hardware, IntPtr.Zero)));
            }
            if (TryGetRemHitInterface(out T remHitInterface))
            {
                return remHitInterface;
            }
            return base.GetInterface<T>();
        }

        /// <summary>
        /// Opens the device with the lines of its mixer, its EEPROM calibration (loaded) and its REM
        /// calibration (from its product data), and starts watching the Bluetooth headset; false
        /// without a session or when no device answers.
        /// </summary>
        public override bool Open(bool quickOpen)
        {
            lock (this)
            {
                base.Open(quickOpen);
                CProductSignature signature;
                if (ModeSwitch == null || !m_modeSwitch->ReadSignature(&signature))
                {
                    return false;
                }
                if (m_mixerLines.Count == 0)
                {
                    List<InputPinType> inputTypes = new List<InputPinType>(s_inputPins);
                    foreach (OutputPinType outputPin in s_outputPins)
                    {
                        m_mixerLines[outputPin] = new ONEMixerLine(m_modeSwitch, outputPin, inputTypes);
                    }
                }
                IsOpen = true;
                OpenRemHit(m_modeSwitch, () => new Cores.RemHit.FftControl(0, this));
                if (m_audHeadsetStateMonitor == null)
                {
                    m_audHeadsetStateMonitor = new ONEAudHeadsetStateMonitor(this);
                }
                m_audHeadsetStateMonitor.IsActive = true;
                return true;
            }
        }

        /// <summary>
        /// Ends the headset monitor, closes the device with a shutdown and ends the session.
        /// </summary>
        private void FinalizeResources()
        {
            lock (this)
            {
                (m_audHeadsetStateMonitor as IDisposable)?.Dispose();
                m_audHeadsetStateMonitor = null;
                CloseEx(true);
                if (m_modeSwitch != null)
                {
                    CModeSwitch.Destroy(m_modeSwitch);
                    m_modeSwitch = null;
                }
            }
        }

        /// <summary>
        /// The ONE has no patient response button of its own.
        /// </summary>
        public bool IsPatientResponsePushed
        {
            get { return false; }
        }

        internal InputPinType GetInputPin(InputType inputType)
        {
            switch (inputType)
            {
                case InputType.Usb1:
                    return InputPinType.Usb1;
                case InputType.Usb2:
                    return InputPinType.Usb2;
                case InputType.Mic1:
                    return InputPinType.Mic1;
                case InputType.Mic2:
                    return InputPinType.Mic2;
            }
            throw new ArgumentException("InputType unknown");
        }

        /// <summary>
        /// Null while the device is closed or when it has no line for the pin.
        /// </summary>
        internal ONEMixerLine GetMixerLine(OutputPinType outputType)
        {
            ONEMixerLine mixerLine;
            m_mixerLines.TryGetValue(outputType, out mixerLine);
            return mixerLine;
        }

        /// <summary>
        /// The envelope bit of the pin's line; 0 when the ONE has no such line.
        /// </summary>
        internal static int PinTypeToEnvelope(OutputPinType outputType)
        {
            int index = Array.IndexOf(s_outputPins, outputType);
            return index < 0 ? 0 : 1 << index;
        }

        /// <summary>
        /// Damps the mixer line of the output (dB; MUTE_DAMPING mutes it) by the larger of the
        /// damping and the amplifier's one. 0 when done, -1 when the ONE has no line for the pin.
        /// </summary>
        internal int SetDampingAmp(OutputPinType outputType, double damping, double amp)
        {
            ONEMixerLine mixerLine = GetMixerLine(outputType);
            if (mixerLine == null)
            {
                return -1;
            }
            mixerLine.SetInternalDamping(Math.Max(damping, amp));
            return 0;
        }

        /// <summary>
        /// The level damps the output's line below its maximum; it is written by Apply. A "both"
        /// output sets its left and right line.
        /// </summary>
        public override void SetLevel(OutputType outputType, double level)
        {
            if (outputType.IsLikeBoth())
            {
                outputType = outputType.Output();
                SetLevel(outputType | OutputType.Left, level);
                SetLevel(outputType | OutputType.Right, level);
                return;
            }
            lock (this)
            {
                if (IsOpen)
                {
                    OutputPinType outputPin = GetOutputPin(outputType);
                    m_levels[outputPin] = level;
                    SetDampingAmp(outputPin, GetMaxLevel(outputType) - level);
                }
            }
        }

        /// <summary>
        /// Writes what changed: the mixer lines, then the routings and switches, and the envelopes last.
        /// </summary>
        public override void Apply()
        {
            lock (this)
            {
                if (!IsOpen)
                {
                    return;
                }
                foreach (ONEMixerLine mixerLine in m_mixerLines.Values)
                {
                    if (mixerLine.NeedUpdate)
                    {
                        mixerLine.Update();
                    }
                }
                UpdateRoutings();
                UpdateAcOutputSwitches();
                UpdateBcRouting();
                UpdateBtSwitches();
                UpdateEnvelopes(false);
            }
        }

        /// <summary>
        /// Only the envelopes of lines that carry a signal are opened; an unchanged mask is not
        /// written again.
        /// </summary>
        internal bool UpdateEnvelopes(bool wait)
        {
            m_setEnvelopes = m_envelopes & CalcEnvelopeMask();
            if (m_setEnvelopes == m_prevEnvelopes)
            {
                return true;
            }
            if (!WriteRegister(EnvelopesCommand, m_setEnvelopes, wait))
            {
                return false;
            }
            m_prevEnvelopes = m_setEnvelopes;
            return true;
        }

        internal bool UpdateRoutings()
        {
            return WriteRegister(RoutingsCommand, m_routings, false);
        }

        internal bool UpdateAcSwitches()
        {
            return WriteRegister(AcSwitchesCommand, m_acSwitches, false);
        }

        internal bool UpdateAcOutputSwitches()
        {
            return WriteRegister(AcOutSwitchesCommand, m_acOutSwitches, false);
        }

        /// <summary>
        /// The bone conductor takes the side whose bone line is routed: bit 0x01 left, 0x02 right.
        /// </summary>
        internal bool UpdateBcRouting()
        {
            m_bcRouting = 0;
            ONEMixerLine left = GetMixerLine(OutputPinType.BC | OutputPinType.Left);
            ONEMixerLine right = GetMixerLine(OutputPinType.BC | OutputPinType.Right);
            if (left != null && left.IsRoutedToAny)
            {
                m_bcRouting |= 0x01;
            }
            if (right != null && right.IsRoutedToAny)
            {
                m_bcRouting |= 0x02;
            }
            return WriteRegister(BcRoutingCommand, m_bcRouting, false);
        }

        /// <summary>
        /// Writes the attenuator of the AC output of the side (Earside numbering: 0 left, 1 right,
        /// 2 both).
        /// </summary>
        internal bool UpdateAcAttenuators(int side)
        {
            if (!IsOpen || m_modeSwitch == null)
            {
                return false;
            }
            ushort first = (ushort)(side == (int)Earside.Both ? 0 : side);
            ushort count = (ushort)(side == (int)Earside.Both ? 2 : 1);
            fixed (ushort* attenuators = &m_acAttenuators[first])
            {
                return ((CHidSwitch*)m_modeSwitch)->WriteCommand(AcAttenuatorsCommand, first, count, attenuators, count * sizeof(ushort), false);
            }
        }

        public override void SetLed(LedColors ledColor)
        {
            m_ledColor = ledColor;
            WriteRegister(LedCommand, (int)ledColor, false);
        }

        /// <summary>
        /// Writes the value (16 bits); false when the device is closed or the write fails.
        /// </summary>
        private bool WriteRegister(byte command, int value, bool wait)
        {
            if (!IsOpen || m_modeSwitch == null)
            {
                return false;
            }
            ushort data = (ushort)value;
            return ((CHidSwitch*)m_modeSwitch)->WriteCommand(command, 0, 1, &data, sizeof(ushort), wait);
        }
    }
}
