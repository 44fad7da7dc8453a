/*
 * Places a setting's view beside a title element and lets that view adjust the title's alignment,
 * margin and visibility through attached properties. Values already set on the view are copied
 * when the presenter loads. Later changes reach the title through a shared callback that walks up
 * the visual tree to the enclosing presenter. The presenter takes its data context from the
 * wrapped view.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Common.SettingsUi.Views
{
    /// <summary>
    /// Interaction logic for SettingPresenter.xaml
    /// </summary>
    public partial class SettingPresenter : Grid
    {
        /// <summary>
        /// Set by the view constructor to the wrapped view.
        /// </summary>
        private static readonly DependencyProperty SettingViewProperty = DependencyProperty.Register("SettingView", typeof(FrameworkElement), typeof(SettingPresenter));

        /// <summary>
        /// Defaults are centered, zero margin and visible; all three properties share
        /// OnTitlePropChanged.
        /// </summary>
        private static readonly DependencyProperty TitleAlignmentProperty = DependencyProperty.RegisterAttached("TitleAlignment",
            typeof(VerticalAlignment), typeof(SettingPresenter), new PropertyMetadata(VerticalAlignment.Center, OnTitlePropChanged));

        private static readonly DependencyProperty TitleMarginProperty = DependencyProperty.RegisterAttached("TitleMargin",
            typeof(Thickness), typeof(SettingPresenter), new PropertyMetadata(new Thickness(0, 0, 0, 0), OnTitlePropChanged));

        private static readonly DependencyProperty TitleVisibilityProperty = DependencyProperty.RegisterAttached("TitleVisibility",
            typeof(Visibility), typeof(SettingPresenter), new PropertyMetadata(Visibility.Visible, OnTitlePropChanged));

        public SettingPresenter()
        {
            InitializeComponent();
        }

        public SettingPresenter(FrameworkElement settingView)
        {
            // Copies the view's data context before InitializeComponent, so the presenter's own
            // bindings see the same view model.
            DataContext = settingView.DataContext;
            SettingView = settingView;
            // Applies values that were set on the view while the change callback could not yet
            // find this presenter; the parameterless constructor has no such step.
            Loaded += (s, e) =>
            {
                Title.VerticalAlignment = GetTitleAlignment(settingView);
                Title.Margin = GetTitleMargin(settingView);
                Title.Visibility = GetTitleVisibility(settingView);
            };
            InitializeComponent();
        }

        public FrameworkElement SettingView
        {
            get => (FrameworkElement)GetValue(SettingViewProperty);
            set => SetValue(SettingViewProperty, value);
        }


        /// <summary>
        /// Set on the wrapped view, not on the presenter.
        /// </summary>
        public static void SetTitleAlignment(UIElement element, VerticalAlignment value)
        {
            element.SetValue(TitleAlignmentProperty, value);
        }

        public static VerticalAlignment GetTitleAlignment(UIElement element)
        {
            return (VerticalAlignment)element.GetValue(TitleAlignmentProperty);
        }

        public static void SetTitleMargin(UIElement element, Thickness value)
        {
            element.SetValue(TitleMarginProperty, value);
        }

        public static Thickness GetTitleMargin(UIElement element)
        {
            return (Thickness)element.GetValue(TitleMarginProperty);
        }

        public static void SetTitleVisibility(UIElement element, Visibility value)
        {
            element.SetValue(TitleVisibilityProperty, value);
        }

        public static Visibility GetTitleVisibility(UIElement element)
        {
            return (Visibility)element.GetValue(TitleVisibilityProperty);
        }

        static void OnTitlePropChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is UIElement element)
            {
                SettingPresenter settingPresenter = FindSelf(element);
                if (settingPresenter != null)
                {
                    // The three properties share this callback and are told apart by the type of
                    // the new value, which differs for each one.
                    switch (e.NewValue)
                    {
                        case Thickness margin:
                            settingPresenter.Title.Margin = margin;
                            break;
                        case Visibility visibility:
                            settingPresenter.Title.Visibility = visibility;
                            break;
                        case VerticalAlignment verticalAlignment:
                            settingPresenter.Title.VerticalAlignment = verticalAlignment;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the nearest SettingPresenter ancestor of d, excluding d itself, or null when the
        /// tree ends first, as it does for an element not yet attached.
        /// </summary>
        private static SettingPresenter FindSelf(DependencyObject d)
        {
            DependencyObject parent = VisualTreeHelper.GetParent(d);
            if (parent == null) return null;
            if (parent is SettingPresenter settingPresenter)
            {
                return settingPresenter;
            }

            return FindSelf(parent);
        }
    }
}
