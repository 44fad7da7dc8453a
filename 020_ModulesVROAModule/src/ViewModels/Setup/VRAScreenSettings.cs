/*
 * Adds a KeepScreenOn flag, on by default, to the base screen settings; VROAViewModel.Activate
 * reads it to keep the display and system awake.
 */
using Common.Config.Attributes;
using Common.Localization.Properties;
using Modules.VROAModule.Base;

namespace Modules.VROAModule.ViewModels.Setup
{
    public class VRAScreenSettings : BaseScreenSettings
    {
        private bool m_keepScreenOn = true;

        [Group("VROATestSettings")]
        [Label("VRASettingsKeepScreenOn")]
        public bool KeepScreenOn
        {
            get { return m_keepScreenOn; }
            set { SetProperty(value, ref m_keepScreenOn); }
        }
    }
}
