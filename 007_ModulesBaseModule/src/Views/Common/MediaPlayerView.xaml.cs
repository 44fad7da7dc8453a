/*
 * Code-behind for the media player control, with a Compact dependency property. Its change
 * callback is empty, so the code-behind does nothing when Compact changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace Modules.BaseModule.Views.Common
{
    public partial class MediaPlayerView : UserControl
    {
        public MediaPlayerView()
        {
            InitializeComponent();
        }

        private static readonly DependencyProperty CompactProperty =
            DependencyProperty.Register("Compact", typeof(bool), typeof(MediaPlayerView), new PropertyMetadata(OnCompactChanged));

        public bool Compact
        {
            get => (bool)GetValue(CompactProperty);
            set => SetValue(CompactProperty, value);
        }

        private static void OnCompactChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }


    }
}
