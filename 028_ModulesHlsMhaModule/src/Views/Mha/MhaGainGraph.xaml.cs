using System.ComponentModel;
using System.Windows.Controls;

using Common.Interfaces.Enums;

namespace Modules.HlsMhaModule.Views.Mha
{
    /// <summary>
    /// Interaction logic for Mha equalization graph.
    /// </summary>
    public partial class MhaGainGraph : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// None means neither ear is shown.
        /// </summary>
        private Earside m_earside = Earside.None;

        public MhaGainGraph()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raises change events for the two derived flags too, since they depend only on this
        /// value.
        /// </summary>
        public Earside StaticEarside
        {
            get => m_earside;
            set
            {
                if (m_earside == value)
                {
                    return;
                }

                m_earside = value;
                OnPropertyChanged(nameof(StaticEarside));
                OnPropertyChanged(nameof(IsLeftShown));
                OnPropertyChanged(nameof(IsRightShown));
            }
        }

        public bool IsLeftShown => StaticEarside == Earside.Left || StaticEarside == Earside.Both;

        public bool IsRightShown => StaticEarside == Earside.Right || StaticEarside == Earside.Both;

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
