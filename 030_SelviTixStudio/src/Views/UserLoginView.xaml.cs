/*
 * Login view that tracks whether a password has been entered and lets the user reveal it while
 * holding a mouse button down. A PasswordBox offers no bindable text, so the view asks the
 * UserLoginViewModel for the password through its GetPassword delegate and refreshes HavePassword
 * on every PasswordChanged. The reveal handlers copy the password into RevealedPassword and set
 * IsRevealed on press. On release they clear both and return focus to the box.
 */
using System.Windows;
using System.Windows.Input;
using SelviTix.Studio.ViewModels;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace SelviTix.Studio.Views
{
    /// <summary>
    /// Interaction logic for UserLoginView.xaml
    /// </summary>
    public partial class UserLoginView
    {
        public UserLoginView()
        {
            InitializeComponent();
            _PasswordBox.PasswordChanged += OnPasswordChanged;
            UpdateHavePassword();
        }

        public UserLoginView(object context)
        {
            DataContext = context;
            InitializeComponent();
            _PasswordBox.PasswordChanged += OnPasswordChanged;
        }

        private UserLoginViewModel UserLoginViewModel => DataContext as UserLoginViewModel;

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            UpdateHavePassword();
        }

        /// <summary>
        /// HavePassword is false when there is no UserLoginViewModel, no GetPassword delegate, or
        /// an empty password.
        /// </summary>
        private void UpdateHavePassword() => HavePassword = !string.IsNullOrEmpty(UserLoginViewModel?.GetPassword?.Invoke());

        #region Reveal Password DP

        public static readonly DependencyProperty IsRevealedProperty =
            DependencyProperty.Register("IsRevealed", typeof(bool), typeof(UserLoginView),
                new PropertyMetadata(false, OnRevealedCallback));

        public bool IsRevealed
        {
            get { return (bool)GetValue(IsRevealedProperty); }
            set { SetValue(IsRevealedProperty, value); }
        }

        static void OnRevealedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }



        public static readonly DependencyProperty RevealedPasswordProperty = DependencyProperty.Register("RevealedPassword", typeof(string), typeof(UserLoginView), new PropertyMetadata());
        public string RevealedPassword
        {
            get { return (string)GetValue(RevealedPasswordProperty); }
            set { SetValue(RevealedPasswordProperty, value); }
        }

        public static readonly DependencyProperty HavePasswordProperty = DependencyProperty.Register("HavePassword", typeof(bool), typeof(UserLoginView), new PropertyMetadata());
        public bool HavePassword
        {
            get { return (bool)GetValue(HavePasswordProperty); }
            set { SetValue(HavePasswordProperty, value); }
        }

        /// <summary>
        /// Capturing the mouse makes the release arrive here even if the pointer has left the
        /// element, so the password is hidden again.
        /// </summary>
        void OnRevealMouseDown(object sender, MouseButtonEventArgs e)
        {
            (sender as UIElement).CaptureMouse();
            RevealedPassword = (DataContext as UserLoginViewModel)?.GetPassword?.Invoke();
            IsRevealed = true;
        }

        void OnRevealMouseUp(object sender, MouseButtonEventArgs e)
        {
            IsRevealed = false;
            // RevealedPassword is reset to an empty string so the shown text does not linger in
            // the property.
            RevealedPassword = string.Empty;
            (sender as UIElement).ReleaseMouseCapture();
            _PasswordBox.Focus();
        }

        #endregion
    }
}
