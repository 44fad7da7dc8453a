/*
 * Dialog that runs a tone sweep calibration on the Hit core and plots a live curve next to the
 * calibration curve. Activate loads the stored calibration and subscribes to core property
 * changes. Start begins the sweep and listens for stable data, which refreshes both curves as
 * points arrive. When IsRunning changes and the last sweep point has reached MaxFrequency, the
 * sweep is copied into the device calibration and saved. Deactivate unsubscribes, resets the core
 * and returns the calibrator measurements to generic probe mode.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Cores.Core.RemHit;
using Cores.Hit;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Interfaces;
using Modules.HitModule.Views.Common;
using Common.Data.Hit.Common;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Icons;
using Common.Localization.Properties;
using Common.SelviTixUiElements.Module.ViewModels.Hit;
using Common.SuiteTools;

namespace Modules.HitModule.ViewModels.Common
{
    public class ToneSweepCalibrationViewModel : BaseDialogViewModel
    {
        /// <summary>
        /// Source of the core and of the settings that supply the sweep start frequency.
        /// </summary>
        private readonly HitControl m_hitControl;

        /// <summary>
        /// Live curve, filled from stable data while the sweep runs.
        /// </summary>
        private readonly HitProbeCurveData m_curveData;
        /// <summary>
        /// Calibration curve, showing either the stored calibration or the sweep collected so far.
        /// </summary>
        private readonly HitProbeCurveData m_calCurveData;

        private readonly HitCurveViewModel m_hitCurveViewModel;
        private readonly HitCurveViewModel m_calCurveViewModel;

        private readonly int m_maxFrequency;
        /// <summary>
        /// False unless Ctrl+A is held when the dialog activates.
        /// </summary>
        private bool m_showCalibrationCurve;


        public ToneSweepCalibrationViewModel(HitControl hitControl, int maxFrequency)
        {
            m_hitControl = hitControl;
            m_maxFrequency = maxFrequency;

            m_curveData = new HitProbeCurveData();
            m_calCurveData = new HitProbeCurveData();

            m_hitCurveViewModel = new HitCurveViewModel(m_curveData, HitCurveType.RealtimeReferenceProbe, Earside.Right);
            m_calCurveViewModel = new HitCurveViewModel(m_calCurveData, HitCurveType.RealtimeReferenceProbe, Earside.Right);

            // Start and stop are enabled only while the core is stopped or running, respectively;
            // this is re-checked only when OnHitCorePropertyChanged calls Update.
            StartCommand = new ManualCommand(() => Start(), () => !HitCore.IsRunning);
            StopCommand = new ManualCommand(() => Stop(), () => HitCore.IsRunning);

            // set the dialog title and icon
            m_title = Resources.ToneSweepCalibration;
            m_icon = new SignalToneSweepIcon();

            // Replaces the base buttons so the dialog shows only Start, Stop and Close.
            Buttons.Clear();
            Buttons.Add(new DialogButton(ButtonType.Start, StartCommand) { HorizontalAlignment = HorizontalAlignment.Center });
            Buttons.Add(new DialogButton(ButtonType.Stop, StopCommand) { HorizontalAlignment = HorizontalAlignment.Center });
            Buttons.Add(new DialogButton(ButtonType.Close) { HorizontalAlignment = HorizontalAlignment.Right });
        }

        private IHitCore HitCore => m_hitControl.HitCore;

        protected override void Activate()
        {
            // Copies each stored sweep point into a ProbePoint; with no stored calibration the
            // curve gets null.
            m_calCurveData.Points = HitCore.HitCalibration?.ToneSweepCalibration?.Select(p => new ProbePoint(ref p)).ToArray();
            ((INotifyPropertyChanged)HitCore).PropertyChanged += this.OnHitCorePropertyChanged;
            // Holding Ctrl+A while the dialog opens reveals the calibration curve.
            if (KeyboardHelper.IsCtrlDown && KeyboardHelper.IsKeyDown(Key.A))
            {
                ShowCalibrationCurve = true;
            }
        }

        protected override void Deactivate()
        {
            ((INotifyPropertyChanged)HitCore).PropertyChanged -= OnHitCorePropertyChanged;
            // Unsubscribed first, so the reset no longer reaches this dialog's handler.
            HitCore.ResetState();

            // The mode reset applies only to the concrete HitCore; other IHitCore implementations
            // skip it.
            Cores.Hit.HitCore hitCore = HitCore as Cores.Hit.HitCore;
            if (hitCore != null)
            {
                foreach (CalibratorMeasurement measurement in hitCore.CalibratorMeasurement)
                {
                    // Every calibrator measurement goes back to GenericProbe.
                    measurement.Mode = CalibratorMeasurement.CalibratorMode.GenericProbe;

                }
            }
            GC.Collect();

        }

        public int MaxFrequency => m_maxFrequency;

        private void Start()
        {
            // The start frequency comes from the general Hit settings and is assigned before the
            // sweep starts.
            HitCore.StartSweepFrequency = m_hitControl.HitSettings.GeneralHitSettings.ToneSweepStartFrequency;
            HitCore.StartSweepCalibration(MaxFrequency);
            // Both curves are cleared for the new sweep; the stable-data handler below is removed
            // before it is added, so repeated starts keep a single subscription.
            m_calCurveData.Points = null;
            m_curveData.Points = null;
            ((IRemHitCore)HitCore).OnStableData -= this.OnStablePoints;
            ((IRemHitCore)HitCore).OnStableData += this.OnStablePoints;
        }

        /// <summary>
        /// Stops both sides and detaches the stable-data handler, then shows the stored calibration
        /// again rather than the unsaved sweep and clears the live curve.
        /// </summary>
        private void Stop()
        {
            ((IRemHitCore)HitCore).Stop(Earside.Both);
            ((IRemHitCore)HitCore).OnStableData -= OnStablePoints;

            m_calCurveData.Points = HitCore.HitCalibration?.ToneSweepCalibration?.Select(p => new ProbePoint(ref p)).ToArray();
            m_curveData.Points = null;
        }

        /// <summary>
        /// Each stable batch replaces the live curve and redraws the calibration curve from the
        /// in-progress SweepCalibration; the ear side is not used.
        /// </summary>
        private void OnStablePoints(Earside earside, ProbePoint[] points)
        {
            m_curveData.Points = points;
            m_calCurveData.Points = HitCore.SweepCalibration?.Select(p => new ProbePoint(ref p)).ToArray();
        }

        /// <summary>
        /// Copies the sweep into HitCalibration.ToneSweepCalibration and then writes it to the
        /// device for both sides; a failed write only shows a message box.
        /// </summary>
        private void Save()
        {
            using (new WaitCursor())
            {
                HitCore.HitCalibration.ToneSweepCalibration = HitCore.SweepCalibration.ToArray();
                if (((IRemHitCalibration)HitCore.HitCalibration).Save(Earside.Both) == false)
                {
                    SuiteProps.ErrorMessageBox("Error while saving calibration to device.");
                }
            }
        }

        private void OnHitCorePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Only IsRunning changes are handled; other properties are ignored.
            if (args.PropertyName == "IsRunning")
            {
                if ((HitCore.SweepCalibration != null) && (HitCore.SweepCalibration.Count > 0))
                {
                    // Saves only when the sweep reached the end: with MaxFrequency 8000, a last
                    // point at 8000 saves, while a sweep stopped at 4000 does not.
                    if (HitCore.SweepCalibration.LastOrDefault().Frequency == MaxFrequency)
                    {
                        Save();
                    }
                }
                // Refreshes the Start and Stop enabled states after every running-state change,
                // whether or not a save happened.
                StartCommand.Update();
                StopCommand.Update();
            }
        }

        public HitCurveViewModel HitCurveViewModel => m_hitCurveViewModel;
        public HitCurveViewModel CalibrationCurveViewModel => m_calCurveViewModel;

        public bool ShowCalibrationCurve
        {
            get => m_showCalibrationCurve;
            set => SetProperty(value, ref m_showCalibrationCurve);
        }

        public ManualCommand StartCommand { get; }
        public ManualCommand StopCommand { get; }

        /// <summary>
        /// Generates a view which is linked to this view model.
        /// </summary>
        protected override FrameworkElement GenerateView()
        {
            return new ToneSweepCalibrationView(this);
        }
    }
}
