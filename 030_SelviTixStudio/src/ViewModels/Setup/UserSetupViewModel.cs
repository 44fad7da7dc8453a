/*
 * Drives the Users setup page. It lists the access manager's users, tracks a selected user, and
 * offers commands to switch, edit, create, delete and elevate users; each command opens a
 * UserLoginViewModel dialog through the main view model's DialogHelper. Init runs when the view is
 * generated: it subscribes to AccessManager changes and builds the filtered user list, so
 * RefreshUsers and DeleteUser need the view to exist first. Changes to the selection, the current
 * user or the highest access level all go through UpdateProperties, which recomputes the CanChange
 * flags and re-queries the guarded commands.
 */
using Common.Config.Suite;
using Common.Interfaces.Access;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Commands;
using SelviTix.Studio.Services;
using SelviTix.Studio.Views.Setup;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace SelviTix.Studio.ViewModels.Setup
{
    class UserSetupViewModel : BaseSuiteSetupPageViewModel
    {
        private readonly MainViewModel m_mainViewModel;
        private IUser m_selectedUser;
        private string m_name;

        private bool m_canChangeAutoLogin;
        private bool m_canChangeUser;

        private FilteredObservableCollection<IUser> m_shownUsers;

        public UserSetupViewModel(MainViewModel mainViewModel)
        {
            m_mainViewModel = mainViewModel;

            // Modify requires a level allowed to modify users, a selection that is not IsNoahUser,
            // and a highest level at least equal to the selected user's, so no one edits a user
            // ranked above them. Delete instead requires that the selection is not the logged-in
            // user. ChangeUser and Elevate have no predicate and are always enabled.
            ModifyUserCommand = new ManualCommand(ModifyUser, () => AccessLevelExtensions.CanModifyUser(HighestAccessLevel) && SelectedUser != null && !SelectedUser.IsNoahUser && HighestAccessLevel >= SelectedUser.HighestAccessLevel);
            CreateUserCommand = new ManualCommand(CreateUser, () => AccessLevelExtensions.CanCreateUsers(HighestAccessLevel));
            DeleteUserCommand = new ManualCommand(DeleteUser, () => AccessLevelExtensions.CanModifyUser(HighestAccessLevel) && SelectedUser != null && SelectedUser != CurrentUser && HighestAccessLevel >= SelectedUser.HighestAccessLevel);
            ChangeUserCommand = new ManualCommand(ChangeUser);
            ElevateCommand = new ManualCommand(ElevateUser);
            ChangeNoahUserCommand = new ManualCommand(ChangeNoahUser, () => AccessLevelExtensions.CanModifyUser(HighestAccessLevel));
        }

        private void Init()
        {
            AccessManager.PropertyChanged += OnAccessManagerPropertyChanged;

            // Hidden users appear only when the highest access level is Administrator or above.
            m_shownUsers = new FilteredObservableCollection<IUser>(AccessManager.Users, user => !user.Hidden || HighestAccessLevel >= AccessLevel.Administrator);

            SelectedUser = CurrentUser;
        }

        private void UpdateProperties()
        {
            // The shared-database user can never change auto-login or switch user. Auto-login also
            // needs a level above User.
            CanChangeAutoLogin = !CurrentUser.IsNoahUser && AccessManager.HighestAccessLevel > AccessLevel.User;
            CanChangeUser = !CurrentUser.IsNoahUser;

            // Update re-evaluates each command's predicate; ChangeUser and Elevate have none, so
            // they are not refreshed.
            CreateUserCommand.Update();
            DeleteUserCommand.Update();
            ModifyUserCommand.Update();
            ChangeNoahUserCommand.Update();
        }

        public void RefreshUsers()
        {
            // The selection is restored by Guid after the list updates; if that user is no longer
            // shown, the selection becomes null.
            var guid = SelectedUser?.Guid ?? Guid.Empty;
            m_shownUsers.Update();

            SelectedUser = m_shownUsers.FirstOrDefault(u => u.Guid == guid);
        }

        private void ChangeUser()
        {
            var viewModel = new UserLoginViewModel(LoginViewMode.SwitchUser, AccessManager, SelectedUser);
            m_mainViewModel.DialogHelper.ShowDialog(viewModel);
        }

        private void ModifyUser()
        {
            var viewmodel = new UserLoginViewModel(LoginViewMode.EditUser, AccessManager, SelectedUser);
            m_mainViewModel.DialogHelper.ShowDialog(viewmodel);
        }

        private void CreateUser()
        {
            var viewmodel = new UserLoginViewModel(LoginViewMode.NewUser, AccessManager, null);
            m_mainViewModel.DialogHelper.ShowDialog(viewmodel);
        }

        private void ElevateUser()
        {
            var viewmodel = new UserLoginViewModel(LoginViewMode.Elevate, AccessManager, null);
            m_mainViewModel.DialogHelper.ShowDialog(viewmodel);
        }

        private void ChangeNoahUser()
        {
            var viewmodel = new UserLoginViewModel(LoginViewMode.NoahUser, AccessManager, null);
            m_mainViewModel.DialogHelper.ShowDialog(viewmodel);
        }

        private void DeleteUser()
        {
            // Refuses to delete the only shown user at its access level: with two Administrators
            // either one may go, but a single one is kept. The check uses the filtered list, while
            // the index below comes from the full AccessManager.Users.
            if (!m_shownUsers.Any(u => u != m_selectedUser && u.HighestAccessLevel == m_selectedUser.HighestAccessLevel))
            {
                SuiteProps.WarningMessageBox("Cannot delete last user with the same access level");
                return;
            }

            if (SuiteProps.QuestionMessageBox(string.Format(Resources.User_DeleteUserPrompt, m_selectedUser.Name), Resources.Delete))
            {
                var deletedIndex = AccessManager.Users.IndexOf(m_selectedUser);
                AccessManager.DeleteUser(m_selectedUser);

                // Selects the user that moved into the deleted slot, or the last user if the
                // deleted one was at the end. Deleting index 2 of [A,B,C] leaves two users, so B
                // is selected; deleting index 0 selects B, which is now at index 0.
                SelectedUser = deletedIndex >= AccessManager.Users.Count ? AccessManager.Users.Last() : AccessManager.Users[deletedIndex];
            }
        }

        private void OnAccessManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(AccessManager.CurrentUser):
                    // The setter skips UpdateProperties when the selection is unchanged, so the
                    // explicit call keeps the flags and commands current even then.
                    SelectedUser = CurrentUser;
                    UpdateProperties();
                    break;
                case nameof(AccessManager.HighestAccessLevel):
                    UpdateProperties();
                    break;
            }
        }

        public IUser CurrentUser => AccessManager.CurrentUser;
        public AccessLevel CurrentAccessLevel => AccessManager.CurrentAccessLevel;
        public AccessLevel HighestAccessLevel => AccessManager.HighestAccessLevel;

        public IUser SelectedUser
        {
            get => m_selectedUser;
            set
            {
                if (value == m_selectedUser) return;
                m_selectedUser = value;

                // A null selection keeps the previous Name.
                if (m_selectedUser != null)
                    Name = m_selectedUser.Name;
                OnPropertyChanged();

                // The Delete and Modify predicates depend on the selection, so the commands are
                // re-queried on every change.
                UpdateProperties();
            }
        }

        public string Name
        {
            get => m_name;
            set => SetProperty(value, ref m_name);
        }

        public bool CanChangeAutoLogin
        {
            get => m_canChangeAutoLogin;
            private set => SetProperty(value, ref m_canChangeAutoLogin);
        }

        public bool CanChangeUser
        {
            get => m_canChangeUser;
            private set => SetProperty(value, ref m_canChangeUser);
        }

        public bool ShowNoahUser => NoahControl.IsNoahAvailable;

        public Seldavex.MvvmTools.Collections.Interfaces.IObservableCollection<IUser> ShownUsers => m_shownUsers;

        protected override FrameworkElement GenerateView()
        {
            // Init must run before the view is built, so that ShownUsers and the selection exist
            // when UserSetupView receives this view model.
            Init();
            return new UserSetupView(this);
        }

        public ManualCommand CreateUserCommand { get; }
        public ManualCommand ChangeUserCommand { get; }
        public ManualCommand ModifyUserCommand { get; }
        public ManualCommand DeleteUserCommand { get; }
        public ManualCommand ElevateCommand { get; }
        public ManualCommand ChangeNoahUserCommand { get; }

        public override string AccessLevelName => "SuiteUsers";

        public override string ToString() => Resources.Users;

        public override string HelpSubKey => "Users";

        public SuiteSettings SuiteSettings => SuiteProps.GetSetting<SuiteSettings>();
    }
}
