/*
 * Connects the audiometer module to the host. It is available only while the controller returns
 * AUD hardware, builds its icon once on first read, and brackets the view model's life and the
 * compliance checks in mirrored order.
 */
using System;
using System.Windows;

using Common.Icons;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.Print.ViewModels.Aud.Ablb;
using Common.Print.ViewModels.Aud.Stenger;
using Common.Print.ViewModels.Aud.ToneDecay;

using Cores.Compliance;

using Modules.AudModule.ViewModels;
using Modules.BaseModule;
using Modules.BaseModule.ViewModels;

namespace Modules.AudModule
{
    /// <summary>
    /// The audiometer module; the view model is created on activation and dropped on deactivation.
    /// While active, the AUD compliance checks run.
    /// </summary>
    public class AudModule : Module
    {
        private AudViewModel m_viewModel;
        private FrameworkElement m_icon;

        public AudModule(IModuleController moduleController) : base(moduleController, ModuleId.Aud)
        {
        }

        public override BaseModuleViewModel ViewModel => m_viewModel;

        public override FrameworkElement Icon => m_icon ?? (m_icon = new AudIcon());

        /// <summary>
        /// The controller is asked on every read; the result is not cached.
        /// </summary>
        public override bool IsAvailable => TryGetHardware() != null;

        public override Type[] PrintElements => new[]
        {
            typeof(PrintAblbViewModel), typeof(PrintAblbLegendViewModel), typeof(PrintStengerViewModel), typeof(PrintToneDecayTableViewModel)
        };

        public override IHardware TryGetHardware() => m_moduleController.GetHardware(ModuleId.Aud);

        public override void Activate()
        {
            // ??= keeps an existing view model if Activate runs twice without Deactivate in
            // between.
            m_viewModel ??= new AudViewModel(this);
            m_viewModel.Activate();
            // Compliance starts only after the view model is active; Deactivate stops it first,
            // which reverses this order.
            ComplianceControl.AudCompliance.Activate();
        }

        public override void Deactivate()
        {
            ComplianceControl.AudCompliance.Deactivate();
            m_viewModel?.Deactivate();
            // Clearing the field makes the next Activate build a fresh view model.
            m_viewModel = null;
        }
    }
}
