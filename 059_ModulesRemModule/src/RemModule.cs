using System;
using System.Windows;
using Common.Icons;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.Print.ViewModels.Rem;
using Modules.BaseModule;
using Modules.BaseModule.ViewModels;
using Modules.RemModule.ViewModels;

namespace Modules.RemModule
{
    /// <summary>
    /// The Real-Ear Measurement module: available with REM hardware; its view model is created on
    /// the first activation and kept, as the REM core and tests are.
    /// </summary>
    public class RemModule : Module
    {
        private RemViewModel m_viewModel;
        private FrameworkElement m_icon;

        public RemModule(IModuleController moduleController) : base(moduleController, ModuleId.Rem)
        {
        }

        public override BaseModuleViewModel ViewModel => m_viewModel;

        public override FrameworkElement Icon => m_icon ?? (m_icon = new RemIcon());

        public override bool IsAvailable => TryGetHardware() != null;

        public override Type[] PrintElements => new[] { typeof(RemPrintElementViewModel), typeof(RemMpoPrintElementViewModel), typeof(RemTablePrintElementViewModel) };

        public override IHardware TryGetHardware() => m_moduleController.GetHardware(ModuleId.Rem);

        public override void Activate()
        {
            m_viewModel ??= new RemViewModel(this);
            m_viewModel.Activate();
        }

        public override void Deactivate()
        {
            m_viewModel?.Deactivate();
        }
    }
}
