/*
 * Drives one dialog used for several account tasks, selected by LoginViewMode: logging in,
 * switching user, elevating, creating or editing a user, and setting the Noah user's access
 * levels. InitMode runs from the constructor and on every Mode change. It rebuilds the buttons,
 * the access-level lists and the title for the mode, while the Show and Focus properties tell the
 * view which fields to present. Passwords are never stored in fields: the view supplies
 * GetPassword and GetPassword2, and a placeholder stands for an unchanged password when editing. A
 * confirming button runs OnOK, which calls the access manager or its settings and hides the
 * dialog, marking it logged in, only on success.
 */
using Common.Interfaces.Access;
using System;
using System.Linq;
using System.Windows;
using Common.SuiteTools;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Helpers.Implementations;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Interfaces;
using Common.Interfaces.Enums;

namespace SelviTix.Studio.ViewModels
{
    public class UserLoginViewModel : BaseDialogViewModel, IPasswordConsumer, IPasswordConsumer2
    {
        readonly IAccessManager m_accessManager;
        string m_userName;
        /// <summary>
        /// Names of the users not marked hidden, offered for selection in the view.
        /// </summary>
        readonly IObservableCollection<string> m_userStrings;
        LoginViewMode m_mode;
        /// <summary>
        /// Set only by the private Close after OnOK succeeds, in any mode; a cancel leaves it
        /// false.
        /// </summary>
        bool m_loggedIn;
        /// <summary>
        /// User being edited or switched to; when null, the User getter falls back to the access
        /// manager's current user.
        /// </summary>
        IUser m_user;

        /// <summary>
        /// Placeholder put into both password boxes when editing a user. If the first box still
        /// holds it on save, the stored password is left unchanged, and CanReveal stays false while
        /// it is shown.
        /// </summary>
        const string DefaultEmptyPassword = @"$$$$$$$$$$$$$$$$$$$$";

        /// <summary>
        /// Access-level choices, built only in the NewUser, EditUser and NoahUser modes and null
        /// otherwise; the default list holds only levels not above the chosen highest level.
        /// </summary>
        IObservableCollection<AccessLevel> m_highestAccessLevels;
        FilteredObservableCollection<AccessLevel> m_defaultAccessLevels;
        AccessLevel m_highestAccessLevel;
        AccessLevel m_defaultAccessLevel;
        bool m_isUserHidden;

        #region C'tors

        /// <summary>
        /// Preselects the last user's name if that user is still visible, otherwise the first
        /// visible name, which is null when there are no visible users. InitMode runs last because
        /// it reads m_accessManager and m_user.
        /// </summary>
        public UserLoginViewModel(LoginViewMode mode, IAccessManager accessManager, IUser user = null)
        {
            m_mode = mode;
            m_accessManager = accessManager;
            m_user = user;
            m_buttonAlignment = HorizontalAlignment.Right;
            var users = new FilteredObservableCollection<IUser>(m_accessManager.Users, u => !u.Hidden);
            m_userStrings = new ConverterObservableCollection<IUser, string>(users, u => u.Name);
            if (m_accessManager.LastUser != null)
                m_userName = users.FirstOrDefault(u => u.Guid == m_accessManager.LastUser.Guid)?.Name;
            if (m_userName == null)
                m_userName = m_userStrings.FirstOrDefault();
            CanClose = CanCloseHandler;
            InitMode();
        }
        /// <summary>
        /// Plain login dialog, with no user preset.
        /// </summary>
        public UserLoginViewModel(IAccessManager accessManager) : this(LoginViewMode.Login, accessManager)
        { }
        #endregion
        #region Methods

        /// <summary>
        /// Clears the buttons first because this also runs when Mode changes. The OK button is
        /// always added first, and GetTitle relies on that when it reads Buttons[0].
        /// </summary>
        private void InitMode()
        {
            Buttons.Clear();
            ButtonType okButtonType;
            switch (m_mode)
            {
                case LoginViewMode.Login:
                    okButtonType = ButtonType.OK_Go;
                    break;
                case LoginViewMode.SwitchUser:
                    okButtonType = ButtonType.OK_Go;
                    // Shows the passed user, or the current user when none was passed.
                    UserName = User.Name;
                    break;
                case LoginViewMode.Elevate:
                    okButtonType = ButtonType.OK_Go;
                    break;
                case LoginViewMode.NewUser:
                    okButtonType = ButtonType.Create;
                    // Starts with an empty name, so OK stays disabled until a name is typed.
                    UserName = String.Empty;
                    break;
                case LoginViewMode.EditUser:
                    UserName = User.Name;
                    okButtonType = ButtonType.Save;
                    break;
                case LoginViewMode.NoahUser:
                    UserName = Resources.User_DefaultNoahUser;
                    okButtonType = ButtonType.Save;
                    break;
                default:
                    okButtonType = ButtonType.OK_Go;
                    break;
            }

            // Modes not listed below keep no level lists, so the level properties return null for
            // them.
            bool updateHighestLevels = true;
            switch (m_mode)
            {
                case LoginViewMode.NewUser:
                    // A new user is offered levels up to the manager's highest, and the default is
                    // preset to the current level.
                    m_highestAccessLevel = m_accessManager.HighestAccessLevel;
                    m_defaultAccessLevel = m_accessManager.CurrentAccessLevel;
                    break;
                case LoginViewMode.NoahUser:
                    m_highestAccessLevel = AccessManager.AccessSettings.HighestNoahAccessLevel;
                    m_defaultAccessLevel = AccessManager.AccessSettings.DefaultNoahAccessLevel;
                    break;
                case LoginViewMode.EditUser:
                    m_highestAccessLevel = m_user.HighestAccessLevel;
                    m_defaultAccessLevel = m_user.DefaultAccessLevel;
                    IsUserHidden = m_user.Hidden;
                    break;
              
                default:
                    updateHighestLevels = false;
                    break;
            }

            if (updateHighestLevels)
            {
                m_highestAccessLevels = new ObservableCollection<AccessLevel>(m_accessManager.AvailableAccessLevels);
                // With the highest level set to L, only levels up to L are offered as defaults;
                // the HighestAccessLevel setter calls Update to reapply this filter.
                m_defaultAccessLevels = new FilteredObservableCollection<AccessLevel>(m_highestAccessLevels, l => l <= m_highestAccessLevel);
            }
            else
            {
                m_highestAccessLevels = null;
                m_defaultAccessLevels = null;
            }

            // The lambda reads IsOkEnabled each time the button state is queried, not once here.
            Buttons.Add(new DialogButton(okButtonType, () => IsOkEnabled));
            // Only the initial login offers Cancel_Exit; the other modes use a plain Cancel.
            if (m_mode == LoginViewMode.Login)
                Buttons.Add(new DialogButton(ButtonType.Cancel_Exit));
            else
                Buttons.Add(new DialogButton(ButtonType.Cancel));
            // The title is computed last because it depends on the OK button just added.
            Title = GetTitle();
        }

        public LoginViewMode Mode
        {
            get => m_mode;
            set
            {
                if (SetProperty(value, ref m_mode))
                    InitMode();
            }
        }

        /// <summary>
        /// SwitchUser and Elevate have fixed titles. The other modes reuse the OK button's
        /// localized caption, which is looked up by reflection on an EnumResources property named
        /// after the button type; for example, ButtonType.Create reads the property ending in
        /// _Create. If no such property exists, the title is null.
        /// </summary>
        string GetTitle()
        {
            string title;
            switch (m_mode)
            {
                case LoginViewMode.SwitchUser:
                    title = Resources.SwitchTo;
                    break;
                case LoginViewMode.Elevate:
                    title = Resources.User_Elevate;
                    break;
                default:
                    var okButtonText = typeof(EnumResources).GetProperty($"Seldavex_MvvmTools_Interfaces_ButtonType_{Buttons[0].ButtonType}")?.GetValue(this);
                    title = okButtonText as string;
                    // Underscores are stripped from the caption before it is used as the title.
                    title = title?.Replace("_", string.Empty);
                    break;
            }

            return title;
        }

        public IUser User
        {
            get => m_user ?? m_accessManager.CurrentUser;
            set
            {
                // Selecting another user copies that user's name and both access levels into the
                // dialog.
                if (SetProperty(value, ref m_user))
                {
                    UserName = m_user.Name;
                    HighestAccessLevel = m_user.HighestAccessLevel;
                    DefaultAccessLevel = m_user.DefaultAccessLevel;
                }
            }
        }

      
        /// <summary>
        /// The login modes need only a name. NewUser and EditUser also need both password boxes to
        /// match and the first one to reach the configured minimum length. NoahUser is always
        /// enabled.
        /// </summary>
        public bool IsOkEnabled
        {
            get
            {
                var isOkEnabled = false;
                switch (m_mode)
                {
                    case LoginViewMode.Login:
                    case LoginViewMode.SwitchUser:
                    case LoginViewMode.Elevate:
                        isOkEnabled = !String.IsNullOrEmpty(UserName);
                        break;
                    case LoginViewMode.NewUser:
                    case LoginViewMode.EditUser:
                        //for typeOf NoahUser we can allow empty username since username is disabled
                        isOkEnabled = !String.IsNullOrEmpty(UserName);
                        isOkEnabled = isOkEnabled && GetPassword?.Invoke() == GetPassword2?.Invoke();

                        // If GetPassword is not attached, the length is null and the lifted
                        // comparison yields false.
                        isOkEnabled = isOkEnabled && GetPassword?.Invoke().Length >= m_accessManager.AccessSettings.MinimumPasswordLength;
                        break;
                    case LoginViewMode.NoahUser:
                        isOkEnabled = true;
                        break;
                    default:
                        break;
                }

                return isOkEnabled;
            }
        }
        public bool IsLoggedIn => m_loggedIn;

        /// <summary>
        /// Confirming buttons go through OnOK, which hides the dialog only on success, and cancel
        /// buttons close through the base. Any other button type does nothing.
        /// </summary>
        public override void Close(ButtonType buttonType = ButtonType.OK)
        {
            switch (buttonType)
            {
                case ButtonType.Yes:
                case ButtonType.Save:
                case ButtonType.OK_Go:
                case ButtonType.Create:
                    OnOK();
                    break;
                case ButtonType.Cancel:
                case ButtonType.Cancel_Exit:
                    base.Close(buttonType);
                    break;
            }
        }

      
        bool CanCloseHandler(ButtonType buttonType) => true;

        /// <summary>
        /// Hides the dialog through IsShown rather than base.Close and records success for
        /// IsLoggedIn.
        /// </summary>
        void Close()
        {
            m_loggedIn = true;
            IsShown = false;
        }
        void OnOK()
        {
            switch (m_mode)
            {
                case LoginViewMode.Login:
                case LoginViewMode.SwitchUser:
                    // On a wrong name or password a warning is shown and the dialog stays open for
                    // another try.
                    if (m_accessManager.ChangeUser(m_userName, GetPassword?.Invoke()))
                        Close();
                    else
                        SuiteProps.MessageBox(Resources.WrongPassword_String, Resources.Warning, MessageBoxButton.OK, null);
                    break;
                case LoginViewMode.Elevate:
                    if (m_accessManager.Elevate(m_userName, GetPassword?.Invoke()))
                        Close();
                    else
                        SuiteProps.MessageBox(Resources.WrongPassword_String, MessageBoxButton.OK);
                    break;

                case LoginViewMode.EditUser:
                    var user = m_user;
                    // Editing needs an explicit user; without one, nothing happens.
                    if (user == null)
                        return;
                    // Applies only when the current user lowers their own highest level below both
                    // their old level and the manager's highest level. For example, if they are
                    // the only visible account at their old level, the change is refused;
                    // otherwise the user must confirm it.
                    if (user == m_accessManager.CurrentUser && HighestAccessLevel < user.HighestAccessLevel && HighestAccessLevel < m_accessManager.HighestAccessLevel)
                    {
                        if (!m_accessManager.Users.Any(u => u != user && !u.Hidden && (u.HighestAccessLevel == user.HighestAccessLevel)))
                        {
                            SuiteProps.MessageBox(String.Format(Resources.User_CannotLowerAccessLevel, HighestAccessLevel), MessageBoxButton.OK);
                            return;
                        }

                        // Any answer other than OK cancels the save.
                        if (SuiteProps.MessageBox(Resources.User_DowngradingAccessLevel, MessageBoxButton.OK) != MessageBoxResult.OK)
                            return;
                    }

                    if (GetPassword?.Invoke() != GetPassword2?.Invoke())
                    {
                        SuiteProps.MessageBox(Resources.User_PasswordDontMatch, MessageBoxButton.OK);
                        return;
                    }

                    // The name is assigned before the password is set and before ModifyUser is
                    // called.
                    user.Name = UserName;

                    // The stored password is changed only when the box no longer holds the
                    // placeholder.
                    if (GetPassword?.Invoke() != DefaultEmptyPassword)
                        User.SetPassword(GetPassword?.Invoke());


                    user.HighestAccessLevel = HighestAccessLevel;
                    user.DefaultAccessLevel = DefaultAccessLevel;
                    // The hidden flag is changed only when the hidden option was shown in the
                    // dialog.
                    if (ShowHidden)
                        user.Hidden = m_isUserHidden;

                    m_accessManager.ModifyUser(user);
                    Close();
                    break;

                case LoginViewMode.NewUser:
                    // The duplicate check compares names exactly, so it is case-sensitive, and it
                    // includes hidden users.
                    if (m_accessManager.Users.FirstOrDefault(n => n.Name == m_userName) != null)
                    {
                        SuiteProps.MessageBox(Resources.User_AlreadyExists, MessageBoxButton.OK);
                        return;
                    }

                    if (GetPassword?.Invoke() != GetPassword2())
                    {
                        SuiteProps.MessageBox(Resources.User_PasswordDontMatch, MessageBoxButton.OK);
                        return;
                    }

                    // The level fields chosen in the dialog are passed as they are. The last
                    // argument is true when the hidden option is not shown, and otherwise the
                    // inverse of IsUserHidden.
                    m_accessManager.CreateUser(m_userName, null, GetPassword?.Invoke(), m_highestAccessLevel, m_defaultAccessLevel, ShowHidden ? !m_isUserHidden : true);
                    Close();
                    break;
                
                case LoginViewMode.NoahUser:

                    // No user object is involved; only the Noah levels in the access settings
                    // change.
                    AccessManager.AccessSettings.HighestNoahAccessLevel = HighestAccessLevel;
                    AccessManager.AccessSettings.DefaultNoahAccessLevel = DefaultAccessLevel;
                    Close();
                    break;
                default:
                    break;
            }
        }
        #endregion
        #region Properties

        public IAccessManager AccessManager => m_accessManager;

        /// <summary>
        /// Update refreshes the OK button, whose enabled state depends on the name.
        /// </summary>
        public string UserName
        {
            get => m_userName;
            set
            {
                if (SetProperty(value, ref m_userName))
                    Update();
            }
        }

        public IObservableCollection<AccessLevel> HighestAccessLevels
        {
            get => m_highestAccessLevels;
            set => SetProperty(value, ref m_highestAccessLevels);
        }

        public FilteredObservableCollection<AccessLevel> DefaultAccessLevels => m_defaultAccessLevels;

        /// <summary>
        /// Keeps the default within the new ceiling. If the default is above the new highest level,
        /// it drops to that level. If the new highest level exceeds the current access level, the
        /// default resets to the current level.
        /// </summary>
        public AccessLevel HighestAccessLevel
        {
            get => m_highestAccessLevel;
            set
            {
                if (SetProperty(value, ref m_highestAccessLevel))
                {
                    if( DefaultAccessLevel > HighestAccessLevel )
                        DefaultAccessLevel = HighestAccessLevel;
                    else if (HighestAccessLevel > m_accessManager.CurrentAccessLevel)
                        DefaultAccessLevel = m_accessManager.CurrentAccessLevel;
                    // Reapplies the filter so the default list matches the new ceiling.
                    m_defaultAccessLevels.Update();
                }
            }
        }

        public AccessLevel DefaultAccessLevel
        {
            get => m_defaultAccessLevel;
            set => SetProperty(value, ref m_defaultAccessLevel);
        }

        public bool IsUserHidden
        {
            get => m_isUserHidden;
            set => SetProperty(value, ref m_isUserHidden);
        }
      
        /// <summary>
        /// A new command is created on each read, and it runs OnOK directly.
        /// </summary>
        public ManualCommand OKCommand => new ManualCommand(OnOK);
        /// <summary>
        /// Hides the dialog without setting the logged-in flag.
        /// </summary>
        public ManualCommand CancelCommand => new ManualCommand(() => IsShown = false);

        /// <summary>
        /// True when we are editing or adding new user
        /// </summary>
        public bool ShowEditBox => m_mode == LoginViewMode.NewUser || m_mode == LoginViewMode.EditUser || m_mode == LoginViewMode.NoahUser;

        /// <summary>
        /// Am I editing Noah user? Also this can be extended to prevent editing predefined users.
        /// </summary>
        public bool CanEditName => m_mode != LoginViewMode.NoahUser;

        /// <summary>
        /// The Noah user has no password field.
        /// </summary>
        public bool ShowPassword => m_mode != LoginViewMode.NoahUser;
        /// <summary>
        /// The repeat box exists only where a password is being set.
        /// </summary>
        public bool ShowPasswordRepeat => m_mode == LoginViewMode.NewUser || m_mode == LoginViewMode.EditUser;
        public bool ShowAccessLevels => m_mode == LoginViewMode.NewUser || m_mode == LoginViewMode.EditUser || m_mode == LoginViewMode.NoahUser;
        /// <summary>
        /// Only users whose highest access level is Developer (the manufacturer's level) may hide accounts.
        /// </summary>
        public bool ShowHidden => (m_mode == LoginViewMode.NewUser || m_mode == LoginViewMode.EditUser) && (AccessManager.HighestAccessLevel >= AccessLevel.Developer);
        /// <summary>
        /// Focus goes to the name box when it is shown and editable, and to the password box when
        /// no edit box is shown.
        /// </summary>
        public bool FocusEditBox => ShowEditBox && CanEditName;
        public bool FocusPassword => !ShowEditBox && ShowPassword;
        /// <summary>
        /// The focus notifications are raised only when the dialog actually changes from hidden to
        /// shown.
        /// </summary>
        public override bool IsShown
        {
            get => base.IsShown;
            set
            {
                if (base.IsShown != value)
                {
                    base.IsShown = value;
                    if (base.IsShown)
                    {
                        // We have to explicitly raise this property changed because after closing the same instance can be opened again in the same place and we have to refocus it.
                        OnPropertyChanged(nameof(FocusEditBox));
                        OnPropertyChanged(nameof(FocusPassword));
                    }
                }
                
            }
        }

        public IObservableCollection<string> UserStrings => m_userStrings;

        #endregion
        #region Methods 
        protected override FrameworkElement GenerateView() => new Views.UserLoginView(this);
        #endregion
        #region IPasswordConsumer

        /// <summary>
        /// Revealing is blocked while the box holds the placeholder rather than a typed password.
        /// </summary>
        public bool CanReveal => GetPassword?.Invoke() != DefaultEmptyPassword;

        /// <summary>
        /// CanReveal is refreshed together with the base state after every password or name change.
        /// </summary>
        public override void Update()
        {
            base.Update();
            OnPropertyChanged(nameof(CanReveal));
        }

        /// <summary>
        /// Attached by the view, since the password text is kept in the view's password box.
        /// </summary>
        public Func<string> GetPassword { get; set; }
        /// <summary>
        /// In EditUser both boxes start with the placeholder, so an unchanged password passes the
        /// match check; the other modes start empty.
        /// </summary>
        public string InitialPassword => Mode == LoginViewMode.EditUser ? DefaultEmptyPassword : string.Empty;

        public string InitialPassword2 => InitialPassword;
       
        public event Action ResetPassword;
        public event Action ResetPassword2;

        /// <summary>
        /// Once the view reports the password box ready, the button and reveal states are
        /// recomputed.
        /// </summary>
        public bool Initialized { set { if (value) Update(); } }
        public bool Initialized2 { set { if (value) Update(); } }

        /// <summary>
        /// When the first box changes while the second still holds the placeholder, the second is
        /// cleared, so the match check compares typed text.
        /// </summary>
        public Action PasswordChanged => () =>
        {
            if (GetPassword2() == DefaultEmptyPassword)
                ResetPassword2?.Invoke();
            Update();
        };
        #endregion
        #region IPasswordConsumer2

        public Func<string> GetPassword2 { get; set; }
        public Action<string> SetPassword2 { get; set; }

        /// <summary>
        /// Mirrors PasswordChanged: editing the second box clears the first if it still holds the
        /// placeholder.
        /// </summary>
        public Action PasswordChanged2 => () =>
        {
            if (GetPassword() == DefaultEmptyPassword)
                ResetPassword?.Invoke();
            Update();
        };
        #endregion

    }

   
}
