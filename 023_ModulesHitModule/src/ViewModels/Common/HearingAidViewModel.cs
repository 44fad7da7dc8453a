using System.ComponentModel;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.HitModule.ViewModels.Common
{
    /// <summary>
    /// The hearing aid under test for the chosen ear, as the program's hearing-aid manager holds
    /// it (one for both ears unless each has its own).
    /// </summary>
    public class HearingAidViewModel : PropertyChangeHelper
    {
        private Earside m_earside = Earside.Both;
        private HearingAidManager m_manager;

        private HearingAidManager Manager
        {
            get
            {
                if (m_manager == null && (m_manager = SuiteProps.Resolve<HearingAidManager>()) != null)
                    m_manager.PropertyChanged += OnManagerPropertyChanged;
                return m_manager;
            }
        }

        public Earside Earside
        {
            get => m_earside;
            set
            {
                if (SetProperty(value, ref m_earside)) OnPropertyChanged(nameof(SelectedHearingAid));
            }
        }

        /// <summary>The right ear's hearing aid for the right ear, else the left's (the shared one).</summary>
        public HearingAidSettings SelectedHearingAid => m_earside == Earside.Right ? Manager?.RightHearingAid : Manager?.LeftHearingAid;

        private void OnManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(HearingAidManager.LeftHearingAid) || args.PropertyName == nameof(HearingAidManager.RightHearingAid))
                OnPropertyChanged(nameof(SelectedHearingAid));
        }
    }
}
