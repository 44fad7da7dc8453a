/*
 * Measures and applies one ear's reference response calibration. While the dialog is active it
 * listens to the core's property changes: progress is forwarded, and when IsRunning turns false
 * the finished result is averaged into Difference. The Start command clears the old difference and
 * starts the core. OK becomes usable once a difference exists and nothing runs, and closing with
 * OK adds the difference to the ear's reference calibration offset.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Modules.RemModule.Views.RemCommon;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Interfaces;

namespace Modules.RemModule.ViewModels.RemCommon
{
    /// <summary>
    /// Reference response calibration of one ear: with the probe tube held at the reference
    /// microphone, a measurement gives the mean difference of probe over reference; on OK the
    /// reference microphone's calibration offset is raised by it, so both read alike.
    /// </summary>
    public class ReferenceResponseCalibrationViewModel : BaseDialogViewModel
    {
        private readonly IRemHitCore m_remCore;
        private double? m_difference;

        public ReferenceResponseCalibrationViewModel(IRemHitCore remCore, Earside earside)
        {
            m_remCore = remCore;
            // A dual-side request is measured and applied on the left ear only.
            Earside = earside.IsDualSide() ? Earside.Left : earside;
            // Starting is blocked while the core runs; StartCommand.Update re-checks this whenever
            // IsRunning changes.
            StartCommand = new ManualCommand(Start, () => !m_remCore.IsRunning);
            m_buttons.Add(new DialogButton(ButtonType.OK, () => Difference != null && !m_remCore.IsRunning));
            m_buttons.Add(new DialogButton(ButtonType.Cancel));
        }

        public Earside Earside { get; }

        public ManualCommand StartCommand { get; }

        /// <summary>Mean probe minus reference level [dB] of the last measurement; null before one.</summary>
        public double? Difference
        {
            get => m_difference;
            private set => SetProperty(value, ref m_difference);
        }

        public double Progress => m_remCore.TestProgress;

        protected override void Activate()
        {
            base.Activate();
            m_remCore.PropertyChanged += OnRemCorePropertyChanged;
        }

        protected override void Deactivate()
        {
            m_remCore.PropertyChanged -= OnRemCorePropertyChanged;
            // Stopping here ends a measurement that is still running when the dialog closes.
            m_remCore.Stop();
            base.Deactivate();
        }

        private void Start()
        {
            // Clearing first disables OK until the new measurement gives a result.
            Difference = null;
            // A failed start shows a warning only when the core reports an exception; otherwise it
            // fails silently.
            if (!m_remCore.Start(out Exception exception, true, Earside) && exception != null)
                SuiteProps.WarningMessageBox(exception.Message);
        }

        private void OnRemCorePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(IRemHitCore.TestProgress):
                    OnPropertyChanged(nameof(Progress));
                    break;
                case nameof(IRemHitCore.IsRunning):
                    StartCommand.Update();
                    // Results are read only once the run has stopped. For points whose Output
                    // minus Input are 2, 3 and 4 dB, Difference becomes 3 dB. A missing or empty
                    // result leaves it null.
                    var points = m_remCore.IsRunning ? null : m_remCore.GetResult(Earside)?.Points;
                    if (points != null && points.Length > 0) Difference = points.Average(p => p.Output - p.Input);
                    break;
            }
        }

        public override void Close(ButtonType buttonType)
        {
            // The difference is added to the current offset, so an offset of 1.5 dB and a
            // difference of 3 dB give 4.5 dB.
            if (buttonType.IsOK() && Difference != null)
                m_remCore.SetReferenceCalOffset(Earside, m_remCore.GetReferenceCalOffset(Earside) + Difference.Value);
            base.Close(buttonType);
        }

        protected override FrameworkElement GenerateView() => new ReferenceResponseCalibrationView(this);
    }
}
