/*
 * Microphone calibration dialog for the Hit module that reads and writes its calibration levels
 * directly on the GeneralHitSettings instance resolved from the settings manager. The coupler
 * microphone starts as the active choice. When UseOppositeMicrophone is set, the target level
 * reads as a fixed 85 and writes are dropped, so the stored signal level is left untouched.
 */
using System.Collections.Generic;
using System.Windows;
using Common.Config.TestSettings.Hit;
using Common.Config.TestSettings.Hit.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Hardware;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Services;
using Modules.HitModule.Views.Common;
using Modules.RemModule.ViewModels.RemCommon;

namespace Modules.HitModule.ViewModels.Common
{
    public class HitMicCalibrationViewModel : BaseMicCalibrationViewModel
    {
        /// <summary>
        /// Shared settings object; both level properties read and write it instead of keeping their
        /// own fields.
        /// </summary>
        private readonly GeneralHitSettings m_hitSettings;

        /// <summary>
        /// The list order sets the display order, with all microphones first; the coupler microphone
        /// remains the active default.
        /// </summary>
        private readonly List<RemHitMics> m_hitMics = new List<RemHitMics>(3)
        {
            RemHitMics.All,
            RemHitMics.Coupler,
            RemHitMics.Reference,
        };

        public HitMicCalibrationViewModel(IRemHitCore core, IRemHitCalibration calibration)
            : base(core, calibration)
        {
            m_hitSettings = SeldavexServiceProvider.Resolve<ISettingsManager>().GetSetting<HitSettings>().GeneralHitSettings;
            // Starts on the coupler even though All is listed first.
            m_activeMicrophones = RemHitMics.Coupler;
            Title = Resources.HitMicrophoneCalibration;
        }

        public override double TargetLevel
        {
            // With the opposite microphone in use, the fixed 85 replaces the configured signal
            // level.
            get => UseOppositeMicrophone
                ? 85d
                : m_hitSettings.CalibrationSignalLevel;

            set
            {
                // Ignores writes in that mode, so the fixed value never overwrites the stored
                // calibration signal level.
                if (UseOppositeMicrophone)
                {
                    return;
                }
                // The store action writes straight into GeneralHitSettings, so the change lands in
                // the resolved settings instance.
                SetProperty(value, TargetLevel, () => m_hitSettings.CalibrationSignalLevel = value);
            }
        }

        public override double ToneLevel
        {
            get => m_hitSettings.CalibrationToneLevel;
            set => SetProperty(value, ToneLevel, () => m_hitSettings.CalibrationToneLevel = value);
        }

        /// <summary>
        /// Returns the same list instance on every call, in the display order set by m_hitMics.
        /// </summary>
        public override List<RemHitMics> AvailableMicrophones => m_hitMics;

        protected override FrameworkElement GenerateView() => new HitMicCalibrationView(this);
    }
}
