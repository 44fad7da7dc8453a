/*
 * Exposes the talk-forward and monitor controls of the service by passing each property straight
 * through to the talk-forward object or to the audiometer's monitor. The talk-forward members use
 * m_talkForward without a null check, so OpenLink must have run first. The monitor members
 * tolerate a missing audiometer or monitor: reads give 0 and writes are ignored.
 */
namespace AudApi
{
    using System;
    using Common.Interfaces.Core.Aud;
    using Common.Interfaces.Enums;
    using Common.Interfaces.Core.Aud;
    using Common.Interfaces.Hardware;

    using Common.Data.Aud.Common;
    using Common.Interfaces.Core.Common;
    using Common.Interfaces.Data;
    using System.ServiceModel;
    using Common.Config.TestSettings.Aud.Common;
    using System.Threading;
    using Seldavex.MvvmTools.Services;
    using Common.Data.Aud.Audiometry;
    using System.Security.Policy;

    internal partial class AudService : MarshalByRefObject, IAudService
    {
        #region Talk Forward

        /// <summary>
        /// Toggling this changes how SetSignal and SetLevel behave: while it is active they only
        /// store the requested value and leave the channels untouched.
        /// </summary>
        public bool IsTalkForwardEnalbed
        {
            get => this.m_talkForward.IsActive;
            set => this.m_talkForward.IsActive = value;
        }

        public double TalkForwardInputGainMin => this.m_talkForward.InputGainMin;

        public double TalkForwardInputGainMax => this.m_talkForward.InputGainMax;

        public double TalkForwardLevelMin => this.m_talkForward.LevelMin;

        public double TalkForwardLevelMax => this.m_talkForward.LevelMax;

        /// <summary>
        /// These limits fall back to 0.0 when there is no audiometer or monitor, so a missing
        /// monitor reports a range of 0 to 0.
        /// </summary>
        public double MonitorSignalLevelMin => this.m_audiometer?.Monitor?.SignalLevelMin ?? 0.0;

        public double MonitorSignalLevelMax => this.m_audiometer?.Monitor?.SignalLevelMax ?? 0.0;

        public double MonitorTalkbackLevelMin => this.m_audiometer?.Monitor?.TalkBackLevelMin ?? 0.0;

        public double MonitorTalkbackLevelMax => this.m_audiometer?.Monitor?.TalkBackLevelMax ?? 0.0;

        public double TalkForwardInputGain
        {
            get => this.m_talkForward.InputGain;
            set => this.m_talkForward.InputGain = value;
        }

        public double TalkForwardLevel
        {
            get => this.m_talkForward.Level;
            set => this.m_talkForward.Level = value;
        }

        public double MonitorSignalLevel
        {
            get => this.m_audiometer?.Monitor?.SignalLevel ?? 000;
            // A write is dropped silently when there is no monitor, so the next read returns 0
            // rather than the value just set.
            set
            {
                if (this.m_audiometer?.Monitor != null)
                {
                    this.m_audiometer.Monitor.SignalLevel = value;
                }
            }
        }

        public double MonitorMaskingLevel
        {
            get => this.m_audiometer?.Monitor?.MaskingLevel ?? 00.0;
            set
            {
                if (this.m_audiometer?.Monitor != null)
                {
                    this.m_audiometer.Monitor.MaskingLevel = value;
                }
            }
        }

        public double MonitorTalkbackLevel
        {
            get => this.m_audiometer?.Monitor?.TalkBackLevel ?? 0.0;
            set
            {
                if (this.m_audiometer?.Monitor != null)
                {
                    this.m_audiometer.Monitor.TalkBackLevel = value;
                }
            }
        }

        #endregion

    }
}
