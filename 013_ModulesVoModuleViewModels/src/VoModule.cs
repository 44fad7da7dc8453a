/*
 * Registers the video otoscopy module under ModuleId.Vo and hands out its view model and icon. The
 * view model exists only after the first Activate and is reused on every later activation.
 */
using System.Windows;
using Common.Icons;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Modules.BaseModule;
using Modules.BaseModule.ViewModels;
using Modules.VoModule.ViewModels;

namespace Modules.VoModule
{
    /// <summary>
    /// Module entry for video otoscopy; the view model is created on first activation and kept.
    /// </summary>
    public class VoModule : Module
    {
        private VoModuleViewModel m_viewModel;
        private FrameworkElement m_icon;

        public VoModule(IModuleController moduleController) : base(moduleController, ModuleId.Vo)
        {
        }

        public override BaseModuleViewModel ViewModel => m_viewModel;

        /// <summary>
        /// Builds the icon on the first read and returns the same instance after that.
        /// </summary>
        public override FrameworkElement Icon => m_icon ?? (m_icon = new VoIcon());

        public override bool IsAvailable => true;

        public override void Activate()
        {
            m_viewModel ??= new VoModuleViewModel(this);
            m_viewModel.Activate();
        }

        public override void Deactivate()
        {
            // Before the first Activate there is no view model, so Deactivate does nothing.
            m_viewModel?.Deactivate();
        }
    }
}
