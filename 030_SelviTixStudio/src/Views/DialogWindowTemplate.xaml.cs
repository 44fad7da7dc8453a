/*
 * Styled dialog window that defers to a DialogViewModel in its DataContext: key presses go to its
 * HandleKeyDown, and closing is cancelled while its CanClose is false. Both constructors cap the
 * height at the screen work area. Once loaded, they move keyboard focus to the first focusable
 * element so the dialog can be used from the keyboard at once.
 */
using System;
using System.ComponentModel;
using Help;
using Common.SybeVel;
using Common.SybeVel.Controls;
using Seldavex.MvvmTools.Controls;
using System.Windows;
using System.Windows.Input;

namespace SelviTix.Studio.Views
{
    /// <summary>
    /// Interaction logic for DialogWindowTemplate.xaml
    /// </summary>
    public partial class DialogWindowTemplate : StyledWindow
    {
        public DialogWindowTemplate()
        {
            InitializeComponent();
            MaxHeight = SystemParameters.WorkArea.Height;
            Loaded += (s, e) => this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        public DialogWindowTemplate(object context)
        {
            DataContext = context;
            InitializeComponent();

            MaxHeight = SystemParameters.WorkArea.Height;
            Loaded += (s, e) => this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));

        }


        public void OnContentRendered(object sender, EventArgs e)
        {
        }

        private void OnKeyDownHandler(object sender, KeyEventArgs e)
        {
            if (DataContext is DialogViewModel viewModel)
            {
                if (viewModel.HandleKeyDown(e.Key, e.IsRepeat)) e.Handled = true;

            }
        }

        /// <summary>
        /// With no DialogViewModel as DataContext, the close always goes ahead.
        /// </summary>
        internal void OnClosing(object sender, CancelEventArgs e)
        {
            if (DataContext is DialogViewModel viewModel && !viewModel.CanClose)
            {
                e.Cancel = true;
            }
        }
    }
}
