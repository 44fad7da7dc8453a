/*
 * Extends a reward video record with an IsSelected flag that raises change notification, so a
 * bound list can track which entries are checked.
 */
using Modules.VROAModule.Base;
using Common.Config;
using Modules.VROAModule.Base.Remote;

namespace Modules.VROAModule.ViewModels.Setup
{
    public class RewardVideoDTOViewModel : RewardVideoDTO
    {
        public bool IsSelected
        {
            get => m_isSelected;
            set => SetProperty(value, ref m_isSelected, "IsSelected");
        }

        bool m_isSelected;
    }
}
