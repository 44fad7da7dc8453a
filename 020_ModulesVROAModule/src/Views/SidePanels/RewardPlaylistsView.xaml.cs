/*
 * Code-behind for the reward playlist side panel, which takes its data context from the caller and
 * adds a bindable ShowPrev flag.
 */
using System.Windows;
using System.Windows.Controls;

namespace Modules.VROAModule.Views.SidePanels
{
    public partial class RewardPlaylistsView
    {
        public RewardPlaylistsView() { InitializeComponent(); }

        /// <summary>
        /// DataContext is set before InitializeComponent, so bindings created while the XAML loads
        /// already see the supplied context.
        /// </summary>
        public RewardPlaylistsView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }

        public bool ShowPrev { get => (bool)GetValue (ShowPrevProperty);
            set => SetValue (ShowPrevProperty, value); }

        /// <summary>
        /// Registered without metadata, so ShowPrev defaults to false.
        /// </summary>
        static readonly DependencyProperty ShowPrevProperty = DependencyProperty.Register("ShowPrev", typeof(bool), typeof(RewardPlaylistsView)) ;
        
        void OnComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }

    }
}
