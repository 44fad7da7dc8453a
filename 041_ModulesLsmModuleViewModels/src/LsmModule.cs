/*
 * A module for ModuleId.Lsm whose availability and hardware both come from the controller's REM
 * hardware. Its view model is created on the first Activate and reused afterwards, so ViewModel is
 * null until the module has been activated once.
 */
using System;
using System.Windows;
using Common.Icons;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.Print.ViewModels.Rem;
using Modules.BaseModule;
using Modules.BaseModule.ViewModels;
using Modules.LsmModule.ViewModels;

namespace Modules.LsmModule
{
    /// <summary>
    /// The live speech mapping module: available with REM hardware; its view model is created on
    /// the first activation and kept.
    /// </summary>
    public class LsmModule : Module
    {
        private LsmViewModel m_viewModel;
        private FrameworkElement m_icon;

        public LsmModule(IModuleController moduleController) : base(moduleController, ModuleId.Lsm)
        {
        }

        public override BaseModuleViewModel ViewModel => m_viewModel;

        /// <summary>
        /// The icon is created on first read and then cached.
        /// </summary>
        public override FrameworkElement Icon => m_icon ?? (m_icon = new RemIcon());

        /// <summary>
        /// True exactly when the controller returns REM hardware.
        /// </summary>
        public override bool IsAvailable => TryGetHardware() != null;

        public override Type[] PrintElements => new[] { typeof(LsmPrintElementViewModel), typeof(LsmMpoPrintElementViewModel), typeof(RemTablePrintElementViewModel) };

        public override IHardware TryGetHardware() => m_moduleController.GetHardware(ModuleId.Rem);

        public override void Activate()
        {
            // Reusing the existing view model keeps its state between activations.
            m_viewModel ??= new LsmViewModel(this);
            m_viewModel.Activate();
        }

        public override void Deactivate()
        {
            // Before any activation there is no view model, so nothing happens.
            m_viewModel?.Deactivate();
        }
    }
}
