using System;
using System.Windows;
using Common.Icons;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Modules.BaseModule;
using Modules.VROAModule.Print.ViewModels;
using Modules.VROAModule.ViewModels;

namespace Modules.VROAModule
{
    /// <summary>
    /// The VRA/VROA module; the view model is created on the first activation and kept after that.
    /// </summary>
    public class VROAModule : Module
    {
        private VROAViewModel m_viewModel;
        private FrameworkElement m_icon;

        public VROAModule(IModuleController moduleController) : base(moduleController, ModuleId.VROA)
        {
        }

        public override BaseModuleViewModel ViewModel => m_viewModel;

        public override FrameworkElement Icon => m_icon ?? (m_icon = new VroaIcon());

        public override bool IsAvailable => TryGetHardware() != null;

        /// <summary>The report elements of the VRA log: results, no-sound trials and their legend.</summary>
        public override Type[] PrintElements => new[]
        {
            typeof(PrintLoggingResultViewModel), typeof(PrintLoggingNoSoundTrialViewModel), typeof(PrintLoggingLegendViewModel)
        };

        public override IHardware TryGetHardware() => m_moduleController.GetHardware(ModuleId.VROA);

        public override void Activate()
        {
            m_viewModel ??= new VROAViewModel(this);
            m_viewModel.Activate();
        }

        public override void Deactivate()
        {
            m_viewModel?.Deactivate();
        }
    }
}
