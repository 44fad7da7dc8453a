/*
 * Dialog base that drives the core's probe response calibrator. The commands and the OK button
 * follow the calibrator's State, which a PropertyChanged handler tracks between Activate and
 * Deactivate. Closing with OK copies each ear's measured calibration to the core.
 */
using System;
using System.ComponentModel;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.SuiteTools;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Interfaces;

namespace Modules.RemModule.ViewModels.RemCommon
{
    /// <summary>
    /// Probe tube (response) calibration dialog over the device's probe response calibrator:
    /// measures the tube response of the ears, and on OK hands the calibrations to the core.
    /// Without a calibrator on the device nothing can start.
    /// </summary>
    public abstract class BaseProbeResponseCalibrationViewModel : BaseDialogViewModel
    {
        protected readonly IRemHitCore m_remCore;
        protected readonly IRemHitCalibration m_calibration;
        protected readonly IProbeResponseCalibrator m_calibrator;

        protected BaseProbeResponseCalibrationViewModel(IRemHitCore remCore, IRemHitCalibration calibration)
        {
            m_remCore = remCore;
            m_calibration = calibration;
            // A null core, or a core without a calibrator, leaves this null; Start then stays
            // disabled and Apply is skipped on OK.
            m_calibrator = remCore?.ProbeResponseCalibrator;
            StartCommand = new ManualCommand(Start, () => m_calibrator != null && !IsRunning);
            StopCommand = new ManualCommand(() => m_calibrator?.Stop(), () => IsRunning);
            // OK is disabled while calibrating, so no result is applied mid-measurement.
            m_buttons.Add(new DialogButton(ButtonType.OK, () => !IsRunning));
            m_buttons.Add(new DialogButton(ButtonType.Cancel));
        }

        public IProbeResponseCalibrator Calibrator => m_calibrator;

        public ManualCommand StartCommand { get; }

        public ManualCommand StopCommand { get; }

        /// <summary>
        /// False without a calibrator; true only in the Calibrating state.
        /// </summary>
        public bool IsRunning => m_calibrator?.State == TubeCalibratorState.Calibrating;

        /// <summary>The ears to calibrate.</summary>
        public Earside Earside { get; set; } = Earside.Both;

        protected override void Activate()
        {
            base.Activate();
            if (m_calibrator == null) return;
            m_calibrator.PropertyChanged += OnCalibratorPropertyChanged;
            m_calibrator.Activate();
        }

        protected override void Deactivate()
        {
            if (m_calibrator != null)
            {
                // Any running calibration is stopped, then the handler is removed before the
                // calibrator is deactivated.
                m_calibrator.Stop();
                m_calibrator.PropertyChanged -= OnCalibratorPropertyChanged;
                m_calibrator.Deactivate();
            }
            base.Deactivate();
        }

        private void Start()
        {
            // A warning shows only when Start fails with an exception; a failure without one stays
            // silent.
            if (!m_calibrator.Start(out Exception exception, Earside) && exception != null)
                SuiteProps.WarningMessageBox(exception.Message);
        }

        private void OnCalibratorPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only State changes matter: they refresh IsRunning and the enabled state of both
            // commands.
            if (args.PropertyName != nameof(IProbeResponseCalibrator.State)) return;
            OnPropertyChanged(nameof(IsRunning));
            StartCommand.Update();
            StopCommand.Update();
        }

        public override void Close(ButtonType buttonType)
        {
            // Cancel, or a missing calibrator, hands nothing to the core; Apply runs before the
            // base closes the dialog.
            if (buttonType.IsOK() && m_calibrator != null) Apply();
            base.Close(buttonType);
        }

        /// <summary>Hands the measured calibrations of the ears to the core.</summary>
        protected virtual void Apply()
        {
            // An ear without a measured calibration is not set in the core.
            if (m_calibrator.LeftCalibration != null) m_remCore.SetProbeResponseCalibration(Earside.Left, m_calibrator.LeftCalibration);
            if (m_calibrator.RightCalibration != null) m_remCore.SetProbeResponseCalibration(Earside.Right, m_calibrator.RightCalibration);
        }
    }
}
