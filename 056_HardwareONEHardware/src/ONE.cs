/*
 * Keeps a two-channel audio device's mixer and switch state in step with routing, muting and
 * Bluetooth events. Routing calls first update the per-output mixer line. They then recompute
 * shared bit fields (m_routings, m_acOutSwitches, m_btSwitches and m_envelopes), which the Update*
 * methods send to the device. Output types that cover both ears are split into separate Left and
 * Right calls that recurse into the same method. Closing an open device mutes and unroutes while
 * the device is still open, then calls the base close and empties the cached mixer, level and VU
 * data under a lock on the instance. The file also builds probe status text and reports fixed
 * capabilities such as maximum levels and microphone gain ranges.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Common.Interfaces;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.Core.Audiometry;
using Hardware.CommonHardware;
using Common.Interfaces.Core.RemHit;

namespace Hardware.ONEHardware
{
    public partial class ONE : BtAvantHardwareDevice, IAudHardwareDevice, IRemHardwareDevice, IBtAudHardwareDevice, IBtRemHardwareDevice, IBtHardwareDevice
    {
        #region Internal methods

        /// <summary>
        /// ORs together the envelope bit of every mixer line that currently has a signal, and
        /// returns 0 when there are no lines or none has a signal. Two signalling lines whose pins
        /// map to different bits give the union of both bits; two lines that map to the same bit
        /// give that bit once.
        /// </summary>
        internal int CalcEnvelopeMask()
        {
            int rv = 0;
            foreach (ONEMixerLine line in m_mixerLines.Values)
            {
                if (line.HaveActualSignal)
                {
                    rv |= PinTypeToEnvelope(line.OutputType);
                }
            }
            return rv;
        }

        /// <summary>
        /// Sets the damping level(amp)  for a particular output.
        /// </summary>
        /// <param name="outputType">The output type.</param>
        /// <param name="level">The level.</param>
        /// <returns>Restult of operation.</returns>
        /// <remarks>Level value is a signal amp value in dB or mute value
        /// (<see cref="BaseHardwareDevice.MUTE_DAMPING"/>) if required the audio to be
        /// muted. Note that dB value is negative.</remarks>
        internal int SetDampingAmp(OutputPinType outputType, double level)
        {
            // Passes the same level as both level arguments of the three-argument overload, so
            // both values that overload takes receive one setting.
            return SetDampingAmp(outputType, level, level);
        }

        /// <summary>
        /// True only when a headset monitor exists and reports a connection; a null monitor reads
        /// as not connected instead of throwing.
        /// </summary>
        internal bool IsBtHeadsetConnected { get { return m_audHeadsetStateMonitor != null && m_audHeadsetStateMonitor.IsConnected; } }

        /// <summary>
        /// Gets the probe text.
        /// </summary>
        /// <returns>Probe text.</returns>
        internal string GetProbeText()
        {
            // Starts as null and stays null when there is no probe monitor or no probe is ready,
            // so callers get null rather than text in that case.
            string text = null;
            if (m_remProbeStateMonitor != null)
            {
                // Visits the two ear sides by casting 0 and 1 to Earside; the side label further
                // down is picked from the loop index, with 0 as Left and 1 as Right.
                for (int i = 0; i < 2; ++i)
                {
                    if (m_remProbeStateMonitor.IsReady((Earside)i))
                    {
                        string info = m_remProbeStateMonitor.GetSerial((Earside)i);
                        int? batChargeNullable = m_remProbeStateMonitor.GetBatteryCharge((Earside)i);
                        string strBat;
                        // The charge part is left out when the battery charge is unknown, not
                        // shown as zero.
                        if (batChargeNullable.HasValue)
                        {
                            strBat = String.Format(" Charge: {0}%", batChargeNullable.Value);
                        }
                        else
                        {
                            strBat = String.Empty;
                        }
                        string strInfo;
                        // The serial-number part is left out when the serial is null or empty.
                        if (!String.IsNullOrEmpty(info))
                        {
                            strInfo = string.Format(" s/n: {0}", info);
                        }
                        else
                        {
                            strInfo = String.Empty;
                        }
                        string strSide;
                        if (i == 0)
                        {
                            strSide = "Left";
                        }
                        else
                        {
                            strSide = "Right";
                        }
                        // Each ready probe appends one newline-terminated line, and += on a null
                        // string starts from empty. For example, a ready left probe with serial
                        // 123 and charge 80 gives "Left Probe: s/n: 123 Charge: 80%\n".
                        text += String.Format("{0} Probe: {1}{2}\n", strSide, strInfo, strBat);
                    }
                }
            }
            return text;
        }

        #endregion

        #region Open / close

        /// <summary>
        /// Only forwards to FinalizeResources, so the disposing and finalizing paths of Dispose
        /// release the same resources.
        /// </summary>
        private void ReleaseResources()
        {
            FinalizeResources();
        }

        public override void Close()
        {
            base.Close();
        }

        /// <summary>
        /// When the device is open, the work runs under a lock on the instance. Unless the device
        /// was quick-opened, it first sets the LED red and mutes and unroutes the outputs, then
        /// calls the base close and drops the cached state. A closed device goes straight to the
        /// base close.
        /// </summary>
        public override void CloseEx(bool shutdown)
        {
            if (IsOpen)
            {
                lock (this)
                {
                    if (!m_isQuickOpen)
                    {
                        SetLed(LedColors.Red);

                        m_envelopes = 0; // mute audio
                        UpdateEnvelopes(false);

                        // Clears the flags SetRoutingValue uses for AC1/Recorders (0x20), BC
                        // (0x10) and FF (0x01), and leaves the Volume (0x02) and Talkback (0x08)
                        // flags as they are. This runs before base.CloseEx, so UpdateRoutings
                        // still reaches an open device.
                        m_routings &= ~(0x20 | 0x10 | 0x01);
                        UpdateRoutings();
                    }

                    base.CloseEx(shutdown);

                    // The caches are emptied after the base close but inside the same lock. Only
                    // m_vuLevels is null-checked, because it may not exist.
                    m_mixerLines.Clear();
                    m_levels.Clear();
                    if (m_vuLevels != null)
                    {
                        m_vuLevels.Clear();
                    }
                    m_epromStorage = null;
                }
            }
            else
            {
                base.CloseEx(shutdown);
            }
        }

        #endregion

        #region ISonicHardwareDevice implementation

        public override void SetRoutingValue(OutputType outputType, InputType inputType, double value)
        {
            // Splits a both-ears output into its Left and Right variants and recurses once for
            // each, so the code below only handles a single side.
            if (outputType.IsLikeBoth())
            {
                outputType = outputType.Output();
                SetRoutingValue(outputType | OutputType.Left, inputType, value);
                SetRoutingValue(outputType | OutputType.Right, inputType, value);
            }
            else
            {
                // True only when value is strictly below MUTE_DAMPING; a value equal to
                // MUTE_DAMPING counts as not damping and clears the AC output switch bits below.
                bool damping = (value < MUTE_DAMPING);
                OutputPinType pin = GetOutputPin(outputType);
                ONEMixerLine line = GetMixerLine(pin);
                // An output with no mixer line is ignored, and none of the flags change.
                if (line != null)
                {
                    line.SetExternalDamping(GetInputPin(inputType), value);

                    // After the new damping is stored, whether the line is routed from any input
                    // decides if this output group's flag is set or cleared. The switch masks out
                    // the side bits, so Left and Right of one output share a flag, and the flag
                    // follows whichever side was updated last.
                    if (line.IsRoutedToAny)
                    {
                        // turn on the corresponding routing flag
                        int routeFlag = 0;
                        // Pins not listed here leave routeFlag at 0, which turns the OR below into
                        // a no-op.
                        switch (pin & ~(OutputPinType.Left | OutputPinType.Right))
                        {
                            case OutputPinType.AC1:
                            case OutputPinType.Recorders:
                                routeFlag = 0x20;
                                break;

                            case OutputPinType.FF:
                                routeFlag = 0x01;
                                break;

                            case OutputPinType.BC:
                                routeFlag = 0x10;
                                break;

                            case OutputPinType.Volume:
                                routeFlag = 0x02;
                                break;

                            case OutputPinType.Talkback:
                                routeFlag = 0x08;
                                break;
                        }
                        m_routings |= routeFlag;
                    }
                    else
                    {
                        // turn off the corresponding routing flag
                        int routeFlag = 0;
                        // Same pin-to-flag table as above; an unlisted pin gives 0, and clearing
                        // with ~0 leaves m_routings unchanged.
                        switch (pin & ~(OutputPinType.Left | OutputPinType.Right))
                        {
                            case OutputPinType.AC1:
                            case OutputPinType.Recorders:
                                routeFlag = 0x20;
                                break;

                            case OutputPinType.FF:
                                routeFlag = 0x01;
                                break;

                            case OutputPinType.BC:
                                routeFlag = 0x10;
                                break;

                            case OutputPinType.Volume:
                                routeFlag = 0x02;
                                break;

                            case OutputPinType.Talkback:
                                routeFlag = 0x08;
                                break;
                        }
                        m_routings &= ~routeFlag;
                    }
                    
                    if (damping)
                    {
                        int mask = 0;
                        // Only AC1 pins affect the AC output switches: bit 0x01 for the left side
                        // and 0x02 for the right. For example, Left|AC1 with a value below
                        // MUTE_DAMPING sets 0x01, while any non-AC1 pin builds mask 0 and changes
                        // nothing.
                        if ((pin & (OutputPinType.Left | OutputPinType.AC1)) == (OutputPinType.Left | OutputPinType.AC1))
                        {
                            mask |= 0x01;
                        }
                        if ((pin & (OutputPinType.Right | OutputPinType.AC1)) == (OutputPinType.Right | OutputPinType.AC1))
                        {
                            mask |= 0x02;
                        }
                        m_acOutSwitches |= mask;
                    }
                    else
                    {
                        int mask = 0;
                        if ((pin & (OutputPinType.Left | OutputPinType.AC1)) == (OutputPinType.Left | OutputPinType.AC1))
                        {
                            mask |= 0x01;
                        }
                        if ((pin & (OutputPinType.Right | OutputPinType.AC1)) == (OutputPinType.Right | OutputPinType.AC1))
                        {
                            mask |= 0x02;
                        }
                        m_acOutSwitches &= ~mask;
                    }

                    // Handle BT headset switches
                    int newSwitches = 0x00;

                    // Start BT headphone playback if active for a new or updated receiver
                    foreach (ONEMixerLine aLine in m_mixerLines.Values)
                    {
                        // Any routed AC or BC line selects 0x50.
                        if (aLine.OutputType.IsAC() || aLine.OutputType.IsBC())
                        {
                            if (aLine.IsRoutedToAny)
                            {
                                newSwitches = 0x50;
                                break;
                            }
                        }
                    }

                    foreach (ONEMixerLine aLine in m_mixerLines.Values)
                    {
                        // Any line routed from a master volume, talkback or sound field input
                        // selects 0x05. Because this loop runs second, it replaces 0x50 when both
                        // conditions hold.
                        if (aLine.IsRoutedTo(InputPinType.MasterVolume) || aLine.IsRoutedTo(InputPinType.MasterVolumeTalkback) 
                            || aLine.IsRoutedTo(InputPinType.SoundField) || aLine.IsRoutedTo(InputPinType.SoundFieldAux))
                        {
                            newSwitches = 0x05;
                            break;
                        }
                    }

                    // Bits are only added here, never removed. The shutdown timer is stopped for
                    // the new bits before they are ORed into m_btSwitches.
                    if (newSwitches != 0)
                    {
                        StopBTShutdownTimer(newSwitches);
                        m_btSwitches |= newSwitches;
                    }
                }
            }
        }

        /// <summary>
        /// Like SetRoutingValue, this only changes the mixer line and the cached bit fields and
        /// pushes nothing to the device itself. It also leaves m_btSwitches untouched.
        /// </summary>
        public override void ClearRoutingValues(OutputType outputType)
        {
            if (outputType.IsLikeBoth())
            {
                outputType = outputType.Output();
                ClearRoutingValues(outputType | OutputType.Left);
                ClearRoutingValues(outputType | OutputType.Right);
            }
            else
            {
                OutputPinType pin = GetOutputPin(outputType);
                ONEMixerLine line = GetMixerLine(pin);
                if (line != null)
                {
                    // Mutes every external damping on the line and then clears its routing flag
                    // and AC1 switch bit unconditionally, without checking whether other inputs
                    // are still routed.
                    line.MuteExternalDampings();
                    // turn off the corresponding routing flag
                    int routeFlag = 0;
                    switch (pin & ~(OutputPinType.Left | OutputPinType.Right))
                    {
                        case OutputPinType.AC1:
                        case OutputPinType.Recorders:
                            routeFlag = 0x20;
                            break;

                        case OutputPinType.FF:
                            routeFlag = 0x01;
                            break;

                        case OutputPinType.BC:
                            routeFlag = 0x10;
                            break;

                        case OutputPinType.Volume:
                            routeFlag = 0x02;
                            break;

                        case OutputPinType.Talkback:
                            routeFlag = 0x08;
                            break;
                    }
                    m_routings &= ~routeFlag;
                    int mask = 0;
                    if ((pin & (OutputPinType.Left | OutputPinType.AC1)) == (OutputPinType.Left | OutputPinType.AC1))
                    {
                        mask |= 0x01;
                    }
                    if ((pin & (OutputPinType.Right | OutputPinType.AC1)) == (OutputPinType.Right | OutputPinType.AC1))
                    {
                        mask |= 0x02;
                    }
                    m_acOutSwitches &= ~mask;
                }
            }
        }

        public override void SetProbeLed(Earside side, LedColors ledColor)
        {
            // ONE does not support LEDs.
        }

        /// <summary>
        /// Only stores the flag; SetProbeLed ignores it on this device.
        /// </summary>
        public override bool UseProbeLeds { get { return m_useProbeLeds; } set { m_useProbeLeds = value; } }

        #endregion

        #region ISonicServerHardwareDevice implementation

        public override bool MuteOutputs(IList<OutputType> outputTypes, bool mute, bool wait)
        {
            // IsOpen is checked once before the lock for a cheap early exit and again inside it,
            // because a close can finish while this call waits for the lock.
            if (!IsOpen)
            {
                return false;
            }
            lock (this)
            {
                if (IsOpen)
                {
                    int prevEnvelopes = m_envelopes;
                    if (outputTypes == null)
                    {
                        // A null list sets the whole mask at once. Unmuting restores
                        // Envelopes.DEFAULT_MASK, not whatever bits were enabled before.
                        m_envelopes = (ushort)(mute ? 0 : Envelopes.DEFAULT_MASK);
                    }
                    else
                    {
                        foreach (var aOutputType in outputTypes)
                        {
                            OutputType t = aOutputType;
                            if (t.IsLikeBoth())
                            {
                                t = t.Output();
                                if (!mute)
                                {
                                    m_envelopes |= PinTypeToEnvelope(GetOutputPin(t | OutputType.Left));
                                    m_envelopes |= PinTypeToEnvelope(GetOutputPin(t | OutputType.Right));
                                }
                                else
                                {
                                    m_envelopes &= ~PinTypeToEnvelope(GetOutputPin(t | OutputType.Left));
                                    m_envelopes &= ~PinTypeToEnvelope(GetOutputPin(t | OutputType.Right));
                                }
                            }
                            else
                            {
                                if (!mute)
                                {
                                    m_envelopes |= PinTypeToEnvelope(GetOutputPin(t));
                                }
                                else
                                {
                                    m_envelopes &= ~PinTypeToEnvelope(GetOutputPin(t));
                                }
                            }
                        }
                    }

                    // Returns true only when the mask actually changed, and only then sends it
                    // with UpdateEnvelopes(wait). For example, muting an output that is already
                    // muted returns false and sends nothing.
                    bool changed = (prevEnvelopes != m_envelopes);
                    if (changed)
                    {
                        UpdateEnvelopes(wait);
                    }
                    return changed;
                }
                return false;
            }
        }

        public override bool MuteInput(OutputType outputType, InputType inputType, bool mute)
        {
            bool returnValue = false;
            InputPinType input = GetInputPin(inputType);
            // Each side bit present selects that side's mixer line, with the opposite side bit
            // removed before the pin lookup. A both-ears type therefore handles two lines, and a
            // type with neither side bit returns false.
            if ((outputType & OutputType.Left) != 0)
            {
                ONEMixerLine lineLeft = GetMixerLine(GetOutputPin(outputType & ~(OutputType.Right)));
                if (lineLeft != null)
                {
                    // The result is true if either line reports that its mute state was applied,
                    // even when the other line is missing.
                    if (lineLeft.MuteInput(input, mute))
                    {
                        returnValue = true;
                    }
                }
            }
            if ((outputType & OutputType.Right) != 0)
            {
                ONEMixerLine lineRight = GetMixerLine(GetOutputPin(outputType & ~(OutputType.Left)));
                if (lineRight != null)
                {
                    if (lineRight.MuteInput(input, mute))
                    {
                        returnValue = true;
                    }
                }
            }
            return returnValue;
        }

        public override bool GetInputGainRange(InputType inputType, ref double min, ref double max)
        {
            // Only Mic1 and Mic2 report a range, 0 to 30. Any other input returns false and leaves
            // min and max as the caller passed them.
            switch (inputType)
            {
                case InputType.Mic1:
                case InputType.Mic2:
                    min = 0;
                    max = 30;
                    return true;
            }
            return false;
        }

        public override double GetMaxLevel(OutputType outputType, SignalType signbalType, int? frequency)
        {
            // Side bits are masked off, so Left and Right of one output share a limit. Unlisted
            // outputs fall through to 131, the same value as FF.
            switch (outputType & ~(OutputType.Left | OutputType.Right))
            {
                case OutputType.AC1:
                    // For AC1 with a positive frequency, the limit is 134.3, or 131.3 above 19000.
                    // Warble then caps it at 107 from 8000 up and at 106 from 6000 to 7999. For
                    // example, warble at 8000 gives min(134.3, 107) = 107, and a pure tone at
                    // 20000 gives 131.3.
                    if (frequency != null && frequency.Value > 0)
                    {
                        double max = 134.3;
                        if (frequency.Value > 19000)
                        {
                            max = 131.3;
                        }
                        if (signbalType == Common.Interfaces.Enums.SignalType.Warble)
                        {
                            if (frequency.Value >= 8000)
                            {
                                max = Math.Min(max, 107);
                            }
                            else if (frequency.Value >= 6000)
                            {
                                max = Math.Min(max, 106);
                            }
                        }
                        return max;
                    }
                    else
                    {
                        return 134.3;
                    }                    
                case OutputType.RecordersAc:
                    return 133.4;
                
                case OutputType.FF:
                    return 131;
                case OutputType.BC:
                    return 130;
                case OutputType.Volume:
                    return 100;
            }
            return 131;
        }

        #endregion

        #region Protected properties

        /// <summary>
        /// Gets the outputs.
        /// </summary>
        public sealed override IList<OutputType> Outputs
        {
            get
            {
                // Returns the field's list itself; no copy is made here.
                return m_supportedOutputs;
            }
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Fixed counts for this device that do not depend on what is connected.
        /// </summary>
        public override int TalkMicrophoneNumber
        {
            get
            {
                return 1;
            }
        }

        public override int RemMicrophoneNumber
        {
            get
            {
                return 2;
            }
        }

        public virtual int CoreNumber
        {
            get
            {
                return 2;
            }
        }

        public virtual int ProbeNumber
        {
            get
            {
                return 2;
            }
        }

        /// <summary>
        /// Gets the probe gains.
        /// </summary>
        public virtual IList<double> ProbeGains
        {
            get
            {
                // This device reports no probe gain list, so callers must accept null.
                return null;
            }
        }

        /// <summary>
        /// Gets the reference gains.
        /// </summary>
        public virtual IList<double> ReferenceGains
        {
            get
            {
                // This device reports no reference gain list, so callers must accept null.
                return null;
            }
        }

        /// <summary>
        /// Gets or sets the probe gain hint.
        /// </summary>
        public virtual GainHintType ProbeGainHint
        {
            get { return m_probeGainHint; }
            set
            {
            }
        }

        /// <summary>
        /// Handles a change of the Bluetooth connection state.
        /// </summary>
        public override void OnBtConnected(int index, bool isConnected)
        {
            // Disconnect events are dropped entirely, and even the base handler is not called for
            // them. For a connect, the base handler runs first.
            if (isConnected)
            {
                base.OnBtConnected(index, isConnected);

                // When the audio headset link comes up, the cached routing, switch, attenuator and
                // envelope state is sent again, so the reconnected headset matches the current
                // mixer.
                if (index == ONEAudHeadsetStateMonitor.BT_I_AUD)
                {
                    UpdateRoutings();
                    UpdateAcOutputSwitches();
                    UpdateAcSwitches();
                    UpdateBcRouting();

                    UpdateAcAttenuators(2);

                    // Set to -1, a value no mask in m_envelopes takes, so the recorded previous
                    // envelopes no longer match before the current mask is sent.
                    m_prevEnvelopes = -1;
                    UpdateEnvelopes(false);
                }
            }
        }

        #endregion

        /// <summary>
        /// Both paths run FinalizeResources, directly or through ReleaseResources. The base Dispose
        /// always runs in finally, so it still happens if the release throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    ReleaseResources();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                try
                {
                    FinalizeResources();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }
    }
}
