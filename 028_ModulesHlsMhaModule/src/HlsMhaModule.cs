/*
 * Builds its view model when activated and drops it when deactivated, creates the icon on first
 * use, and exposes a view only while a view model exists. Hardware comes from the module
 * controller by module id and is accepted only when its device offers IPlaybackControl. The
 * preferred id from the simulator settings is tried first, then one fallback id, and the first
 * usable result is cached.
 */
using System.Windows;

using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;

using Common.Icons;

using Modules.BaseModule;
using Modules.BaseModule.ViewModels;

using Modules.HlsMhaModule.ViewModels;

namespace Modules.HlsMhaModule
{
    public class HlsMhaModule : Module
    {
        private HlsMhaViewModel m_viewModel;
        private FrameworkElement m_icon;
        /// <summary>
        /// Once non-null, this is returned by every later TryGetHardware call; Deactivate does not
        /// clear it.
        /// </summary>
        private IHardware m_hardware;


        public HlsMhaModule(IModuleController moduleController) : base(moduleController, ModuleId.HlsMha)
        {
        }

        public override BaseModuleViewModel ViewModel => m_viewModel;

        public override FrameworkElement Icon => m_icon ?? (m_icon = new HlsIcon());

        public override FrameworkElement View => m_viewModel?.View;

        public override bool IsAvailable => true;

        public override void Activate()
        {
            // A second Activate without Deactivate reuses the existing view model.
            m_viewModel ??= new HlsMhaViewModel(this);
            m_viewModel.Activate();
        }

        public override void Deactivate()
        {
            m_viewModel?.Deactivate();
            // Dropping the view model means the next Activate builds a new one, which runs its
            // constructor again.
            m_viewModel = null;
        }

        private IHardware TryGetHardware(ModuleId moduleId)
        {

            IHardware hw = m_moduleController.GetHardware(moduleId);
            // A null hardware, a null device or a missing playback interface all give null here.
            if (hw?.Device?.GetInterface<IPlaybackControl>() != null)
            {
                return hw;
            }

            return null;
        }

        public override IHardware TryGetHardware()
        {
            if (m_hardware != null)
            {
                return m_hardware;
            }

            var simSettings = m_moduleController.SettingsManager.GetSetting<global::Common.Config.TestSettings.Simulators.SimSettings>();
            
            m_hardware = TryGetHardware(simSettings.PreferredHardware);
            // A null result is not cached, so the next call searches again.
            if (m_hardware == null)
            {
                // Preferred Aud falls back to Tinnitus; any other preferred id, Tinnitus included,
                // falls back to Aud.
                m_hardware = TryGetHardware(simSettings.PreferredHardware == ModuleId.Aud ? ModuleId.Tinnitus : ModuleId.Aud);
            }

            return m_hardware;
        }

    }
}
