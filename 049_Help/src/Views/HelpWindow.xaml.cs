/*
 * Code-behind of the help window. It sets a HelpViewModel as DataContext, either a new one or one
 * passed in, and routes the tree's selection changes to it. It marks the view model loaded once
 * the window has loaded and disposes it on close; Escape closes the window.
 */
using System;
using System.Windows;
using System.Windows.Input;

using Common.SybeVel.Controls;

using Help.ViewModels;

namespace Help.Views
{
    public partial class HelpWindow : StyledWindow
    {
        #region Constructors

        public HelpWindow()
        {
            DataContext = new HelpViewModel();
            InitializeComponent();
            // Subscribed after InitializeComponent, because m_treeViewControl exists only after
            // the XAML has loaded.
            m_treeViewControl.SelectedItemChanged += (DataContext as HelpViewModel).TreeView_SelectedItemChanged;
         }

        public HelpWindow(HelpViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
            m_treeViewControl.SelectedItemChanged += (DataContext as HelpViewModel).TreeView_SelectedItemChanged;
          }

        #endregion Constructors

        #region Event Handlers

        protected override void OnClosed(EventArgs e)
        {
            (DataContext as HelpViewModel).Dispose();
            m_treeViewControl.SelectedItemChanged -= (DataContext as HelpViewModel).TreeView_SelectedItemChanged;

            base.OnClosed(e);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            (DataContext as HelpViewModel).IsWindowLoaded = true;
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
        }

        #endregion Event Handlers
    }
}
