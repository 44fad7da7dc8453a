using System;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Hardware.CommonHardware;

namespace Hardware.AWRCHardware
{
    /// <summary>
    /// Sound monitor bound to one AWRC device, which it holds for its whole lifetime.
    /// </summary>
    internal class AWRCSoundMonitor : BaseSoundMonitor
    {
        private AWRC m_device;

        public AWRCSoundMonitor(AWRC device)
        {
            m_device = device;
        }

        /// <summary>
        /// The monitor is the talk-mic pin of the device (output Playback). While active it hears the
        /// signal and the masking, which come in on the links out 1 and 2 (the signal on the one of
        /// SignalSide), and the talk back of the talk-mic link, each when enabled, at its level below
        /// the top of its range.
        /// </summary>
        protected override void Update()
        {
            if (IsUpdateSuspended)
            {
                return;
            }
            bool signalLeft = m_signalSide != Earside.Right;
            Route(signalLeft ? InputType.Out1 : InputType.Out2, m_isSignalEnabled, m_signalLevel, SignalLevelRange);
            Route(signalLeft ? InputType.Out2 : InputType.Out1, m_isMaskingEnabled, m_maskingLevel, MaskingLevelRange);
            Route(InputType.In1, m_isTalkBackEnabled, m_talkbackLevel, TalkBackLevelRange);
            m_device.Apply();
        }

        private void Route(InputType inputType, bool isEnabled, double level, Tuple<double, double> range)
        {
            double damping = m_isActive && isEnabled ? range.Item2 - level : BaseHardwareDevice.MUTE_DAMPING;
            m_device.SetRoutingValue(OutputType.Playback, inputType, damping);
        }
    }
}
