/*
 * Keeps IsCommentPopupOpen and the view model's IsEditingComment in step in both directions. Once
 * loaded, the view listens for IsEditingComment changes and copies them into the popup property,
 * but only while the legend is visible. The property's change callback writes popup state back to
 * the view model. The callback fires only on a real value change, which stops the two updates from
 * echoing indefinitely.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Modules.BaseModule.ViewModels.Common;

namespace Modules.BaseModule.Views.Common
{
    public partial class GraphLegendView : UserControl
    {
        private static readonly DependencyProperty IsCommentPopupOpenProperty =
            DependencyProperty.Register("IsCommentPopupOpen", typeof(bool), typeof(GraphLegendView), new PropertyMetadata(OnCommentPopupOpenPropertyChangedCallback));

        public GraphLegendView()
        {
            InitializeComponent();
            // The subscription waits for Loaded so it uses the DataContext in place at that time,
            // not at construction.
            Loaded += (s, e) =>
            {
                SubscribeEvents();
            };
        }

        public GraphLegendView(object context)
        {
            DataContext = context;
            InitializeComponent();
            Loaded += (s, e) =>
            {
                SubscribeEvents();
            };
        }

        public bool IsCommentPopupOpen
        {
            get => (bool)GetValue(IsCommentPopupOpenProperty);
            set => SetValue(IsCommentPopupOpenProperty, value);
        }

        /// <summary>
        /// Moves focus into the comment box as soon as the popup opens, so typing goes straight
        /// into it.
        /// </summary>
        private void EditComment_OnOpened(object sender, System.EventArgs e)
        {
            CommentTextBox.Focus();
        }

        private void SubscribeEvents()
        {
            object contextObject = DataContext;
            // If the DataContext is not a BaseLegendViewModel when the view loads, no handler is
            // attached and the popup never follows the view model.
            if (contextObject is BaseLegendViewModel vm)
            {
                vm.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(BaseLegendViewModel.IsEditingComment))
                    {
                        // Hidden legends ignore the change, so only a visible legend opens its
                        // popup.
                        if (IsVisible)
                            IsCommentPopupOpen = vm.IsEditingComment;
                    }
                };
            }
        }

        private static void OnCommentPopupOpenPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is GraphLegendView me)
            {
                if (me?.DataContext is BaseLegendViewModel vm)
                {
                    vm.IsEditingComment = (bool)e.NewValue;
                }
            }
        }
    }
}
