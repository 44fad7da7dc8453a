using System.Windows;
using Common.Icons;
using Modules.BaseModule.ViewModels.Common;
using Modules.RemModule.Views.RemCommon;

namespace Modules.RemModule.ViewModels.RemCommon
{
    /// <summary>
    /// The overlay side panel of the REM tests: which overlays (targets, thresholds, KEMAR, REUR,
    /// MPO, speech banana) the selected test shows.
    /// </summary>
    public class OverlaySidePanelViewModel : BaseSidePanel
    {
        private UIElement m_icon;
        private UIElement m_panel;
        private bool m_isTargetListAvailable = true;

        public OverlaySidePanelViewModel(IRemViewModel remViewModel)
        {
            RemViewModel = remViewModel;
        }

        public IRemViewModel RemViewModel { get; }

        public override UIElement Icon => m_icon ?? (m_icon = new OverlaysIcon());

        public override UIElement Panel => m_panel ?? (m_panel = new Overlays(this));

        /// <summary>False while the test shows no targets (HL mode), so no target levels can be chosen.</summary>
        public bool IsTargetListAvailable
        {
            get => m_isTargetListAvailable;
            set => SetProperty(value, ref m_isTargetListAvailable);
        }
    }
}
