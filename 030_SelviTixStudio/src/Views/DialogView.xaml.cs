/*
 * User control that offers each key press to a DialogViewModel in its DataContext, and stops the
 * key from routing further when the view model reports it as handled. MaxHeight is capped at the
 * screen work area height.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Help;
using Seldavex.MvvmTools.Controls;


namespace SelviTix.Studio.Views
{
    /// <summary>
    /// Interaction logic for DialogView.xaml
    /// </summary>
    public partial class DialogView : UserControl, INotifyPropertyChanged
    {
        public DialogView()
        {
            InitializeComponent();
            // The work area leaves out the taskbar, so this is the height the desktop can actually
            // show.
            MaxHeight = SystemParameters.WorkArea.Height;
        }

        #region Event Handlers

        private void KeyDownHandler(object sender, KeyEventArgs e)
        {
            if (DataContext is DialogViewModel viewModel)
            {
                if (viewModel.HandleKeyDown(e.Key, e.IsRepeat)) e.Handled = true;

            }
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
