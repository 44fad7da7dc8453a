/*
 * A user control that shows three icon-and-text pairs (left, right, both). Its dependency
 * properties feed the markup, and IsHorizontal rearranges the docking of every pair. The change
 * callback fires only when IsHorizontal changes, so the docking written in the markup stays in
 * place until IsHorizontal is first set to true.
 */
using System.Windows;
using System.Windows.Controls;
using Common.Interfaces.Enums;

namespace Modules.BaseModule.Views.Common
{
    public partial class EarsideView : UserControl
    {
        private static readonly DependencyProperty SupportDualEarsideProperty =
            DependencyProperty.Register("SupportDualEarside", typeof(bool), typeof(EarsideView));
        private static readonly DependencyProperty IconVisibilityProperty =
            DependencyProperty.Register("IconVisibility", typeof(Visibility), typeof(EarsideView));
        /// <summary>
        /// The 40.0 literal must be a double to match the registered type. An int default would
        /// make registration throw.
        /// </summary>
        private static readonly DependencyProperty IconHeightProperty =
            DependencyProperty.Register("IconHeight", typeof(double), typeof(EarsideView), new PropertyMetadata(40.0));

        /// <summary>
        /// Defaults to false. The callback runs only when the value changes.
        /// </summary>
        private static readonly DependencyProperty IsHorizontalProperty =
            DependencyProperty.Register("IsHorizontal", typeof(bool), typeof(EarsideView), new PropertyMetadata(false, OnIsHorizontalPropertyCallback));

        public EarsideView()
        {
            InitializeComponent();
        }

        public bool SupportDualEarside
        {
            get => (bool)GetValue(SupportDualEarsideProperty);
            set => SetValue(SupportDualEarsideProperty, value);
        }

        public double IconHeight
        {
            get => (double)GetValue(IconHeightProperty);
            set => SetValue(IconHeightProperty, value);
        }

        public Visibility IconVisibility
        {
            get => (Visibility)GetValue(IconVisibilityProperty);
            set => SetValue(IconVisibilityProperty, value);
        }

        public bool IsHorizontal
        {
            get => (bool)GetValue(IsHorizontalProperty);
            set => SetValue(IsHorizontalProperty, value);
        }

        /// <summary>
        /// Docks each icon and its text on opposite edges of their DockPanel. Horizontally, the
        /// left pair is mirrored (text left, icon right) while the right and both pairs put the
        /// icon left and the text right. Vertically, every icon goes on top with its text below.
        /// </summary>
        private void UpdateAlignment()
        {

            if (IsHorizontal)
            {
                DockPanel.SetDock(LeftIcon, Dock.Right);
                DockPanel.SetDock(LeftText, Dock.Left);
                DockPanel.SetDock(RightIcon, Dock.Left);
                DockPanel.SetDock(RightText, Dock.Right);
                DockPanel.SetDock(BothIcon, Dock.Left);
                DockPanel.SetDock(BothText, Dock.Right);
            }
            else
            {
                DockPanel.SetDock(LeftIcon, Dock.Top);
                DockPanel.SetDock(LeftText, Dock.Bottom);
                DockPanel.SetDock(RightIcon, Dock.Top);
                DockPanel.SetDock(RightText, Dock.Bottom);
                DockPanel.SetDock(BothIcon, Dock.Top);
                DockPanel.SetDock(BothText, Dock.Bottom);
            }
        }

        /// <summary>
        /// The pattern cast skips any other object type instead of throwing.
        /// </summary>
        private static void OnIsHorizontalPropertyCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var me = d as EarsideView;
            me?.UpdateAlignment();
        }

    }
}
