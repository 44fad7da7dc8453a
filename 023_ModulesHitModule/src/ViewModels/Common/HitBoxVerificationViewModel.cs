/*
 * Dialog that runs the HIT core for a box check. Start clears the curve and starts the core on
 * both ears. Each stable data set the core reports replaces the curve's points. Stop, or closing
 * the dialog, halts the core. Activate and Deactivate must pair up their event subscriptions. The
 * Start and Stop buttons are enabled by the core's running state.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Common.Data.Hit.Common;
using Common.Icons;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.SelviTixUiElements.Module.ViewModels.Hit;
using Common.SuiteTools;
using Cores.Hit;
using Modules.HitModule.Views.Common;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Interfaces;

namespace Modules.HitModule.ViewModels.Common
{
    /// <summary>
    /// Verification of the HIT box: with the coupler microphone at the reference microphone, a
    /// measurement over frequency shows the difference of the two (near 0 dB for a sound box).
    /// </summary>
    public class HitBoxVerificationViewModel : BaseDialogViewModel
    {
        private readonly HitControl m_hitControl;
        /// <summary>
        /// The curve view model shares this data object, so assigning Points here redraws the shown
        /// curve.
        /// </summary>
        private readonly HitProbeCurveData m_curveData = new HitProbeCurveData();

        public HitBoxVerificationViewModel(HitControl hitControl)
        {
            m_hitControl = hitControl;
            CurveViewModel = new HitCurveViewModel(m_curveData, HitCurveType.RealtimeReferenceProbe, Earside.Right);
            // Exactly one of Start and Stop is enabled at a time. Their states are re-checked only
            // when the core reports an IsRunning change.
            StartCommand = new ManualCommand(Start, () => !HitCore.IsRunning);
            StopCommand = new ManualCommand(() => HitCore.Stop(Earside.Both), () => HitCore.IsRunning);
            m_title = Resources.HitModuleViewModel_HitModuleViewModel_Open_HitBox_Verification;
            m_icon = new CheckedIcon();
            // The base dialog's buttons are cleared so that only Start, Stop and Close appear.
            Buttons.Clear();
            Buttons.Add(new DialogButton(ButtonType.Start, StartCommand) { HorizontalAlignment = HorizontalAlignment.Center });
            Buttons.Add(new DialogButton(ButtonType.Stop, StopCommand) { HorizontalAlignment = HorizontalAlignment.Center });
            Buttons.Add(new DialogButton(ButtonType.Close) { HorizontalAlignment = HorizontalAlignment.Right });
        }

        /// <summary>
        /// The core is fetched from the hit control on every use rather than stored.
        /// </summary>
        private IHitCore HitCore => m_hitControl.HitCore;

        public HitCurveViewModel CurveViewModel { get; }

        public ManualCommand StartCommand { get; }

        public ManualCommand StopCommand { get; }

        protected override void Activate()
        {
            // These handlers are removed in Deactivate. Without that, each reopening would add one
            // more subscription.
            HitCore.PropertyChanged += OnHitCorePropertyChanged;
            HitCore.OnStableData += OnStableData;
        }

        protected override void Deactivate()
        {
            HitCore.OnStableData -= OnStableData;
            HitCore.PropertyChanged -= OnHitCorePropertyChanged;
            // Closing the dialog also stops the core, so a measurement is not left running.
            HitCore.Stop(Earside.Both);
        }

        private void Start()
        {
            // The old curve is emptied before new data arrives.
            m_curveData.Points = null;
            // A warning shows only when Start fails and reports an exception. A false return
            // without an exception is silent.
            if (!HitCore.Start(out Exception exception, false, Earside.Both) && exception != null)
                SuiteProps.WarningMessageBox(exception.Message);
        }

        /// <summary>
        /// The ear side is ignored, so data from either ear replaces the same single curve.
        /// </summary>
        private void OnStableData(Earside earside, ProbePoint[] points) => m_curveData.Points = points;

        private void OnHitCorePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Other property changes leave the commands as they are.
            if (args.PropertyName != nameof(HitCore.IsRunning)) return;
            StartCommand.Update();
            StopCommand.Update();
        }

        protected override FrameworkElement GenerateView() => new HitBoxVerificationView(this);
    }
}
