/*
 * Speaker equalization calibration for the Hit core, built on BaseSpeakerCalibrationViewModel in
 * SpeakerResponse mode between 125 and the given maximum frequency. The constructor seeds the
 * displayed calibration from the stored equalization, and Activate loads the same points into the
 * calibrator. Save writes the left-side calibration points back as a new Equalization and saves it
 * to the device for both ear sides, showing an error box if that fails.
 */
using System.Windows;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Cores.Core.RemHit;
using Cores.Hit;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.HitModule.Views.Common;
using Modules.RemModule.ViewModels.RemCommon;
using Common.SuiteTools;

namespace Modules.HitModule.ViewModels.Common
{
    public class HitSpeakerCalibrationViewModel : BaseSpeakerCalibrationViewModel
    {
        private readonly IHitCore m_hitCore;
        private readonly int m_maxFrequency;

        public HitSpeakerCalibrationViewModel(IHitCore hitCore, int maxFrequency) :
            base(hitCore, SpeakerCalibrator.CalibratorMode.SpeakerResponse, 125, maxFrequency)
        {
            m_hitCore = hitCore;
            m_maxFrequency = maxFrequency;

            // Null-conditional access, so a core without HitCalibration yields null and the
            // seeding below is skipped.
            var speakerCalibration = hitCore.HitCalibration?.SpeakerEqualization;

            if (speakerCalibration != null)
            {
                // Only the left calibration is filled, and both its points and gain come from the
                // stored equalization.
                CurrentSpeakerCalibration = new SpeakerCalibration
                {
                    LeftCalibration = new SpeakerCalibrationData
                    {
                        CalibrationPoints = speakerCalibration.EqualizationPoints,
                        InputGain = speakerCalibration.InputGain
                    }
                };
            }

            // Adds a left-aligned View button next to the buttons the base already provides.
            this.Buttons.Add(new Seldavex.MvvmTools.Interfaces.DialogButton(Seldavex.MvvmTools.Interfaces.ButtonType.View, base.ViewCommand) { HorizontalAlignment = System.Windows.HorizontalAlignment.Left });
        }

        public int MaxFrequency => m_maxFrequency;

        protected override void Activate()
        {
            base.Activate();
            // These calibrator adjustments come after base.Activate, so they are the values left
            // in place once activation finishes.
            m_calibrator.ErrorTolerance = 0.5;
            // Cleared before refilling, so repeated activations do not pile up duplicate points.
            m_calibrator.EqualizerPoints.Clear();

            // If any link in this chain is null, the calibrator stays with no equalizer points.
            if (this.m_hitCore.HitCalibration?.SpeakerEqualization?.EqualizationPoints != null)
            {
                foreach (EqPoint eqPoint in this.m_hitCore.HitCalibration.SpeakerEqualization.EqualizationPoints)
                {
                    this.m_calibrator.EqualizerPoints.Add(eqPoint);
                }
            }
        }

        protected override void Save()
        {
            using (new WaitCursor())
            {
                // Only the left calibration points are saved; the same equalization serves both
                // sides below.
                m_hitCore.HitCalibration.SpeakerEqualization = new Equalization(CurrentSpeakerCalibration.LeftCalibration.CalibrationPoints);

                // A false return reports the failure in a message box; nothing is thrown and the
                // in-memory equalization keeps the new points.
                if (((IRemHitCalibration)m_hitCore.HitCalibration).Save(Earside.Both) == false)
                {
                    SuiteProps.ErrorMessageBox("Error saving to EPROM");
                }
            }
        }

        protected override SpeakerCalibrationListViewModel CreateSpeakerCalibrationListViewModel()
        {
            // The list view model is created in hearing-device mode.
            return new SpeakerCalibrationListViewModel(isHearingDevice: true);
        }

        protected override FrameworkElement GenerateView()
        {
            return new HitSpeakerCalibrationView(this);
        }
    }
}
