/*
 * Keeps the program's user accounts, the shared login policy, and who is logged in at which access
 * level. The accounts and policy are stored as one file, read with the configuration's decryptor
 * and written with its encryptor; each password inside is also encrypted with its user's own key.
 * Name and password checks go through CheckPassword, which counts wrong attempts in memory. Login
 * and Elevate then set the levels through SetLevels, which raises the change notifications.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Common.Interfaces.Access;
using Common.Interfaces.Configuration;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace SelviTix.Studio.Services
{
    /// <summary>
    /// A user account of the program. The password is kept encrypted with the user's own key,
    /// which also protects the user's settings files.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class User : PropertyChangeHelper, IUser
    {
        private string m_name;
        private AccessLevel m_highestAccessLevel;
        private AccessLevel m_defaultAccessLevel;
        private bool m_isNoahUser;
        private bool m_isOtoAccessUser;
        private bool m_hidden;

        /// <summary>
        /// The JSON reader builds users through this constructor. An empty id, as from a record
        /// without one, gets a new id, and the id cannot change later because it is the source of
        /// the user's key.
        /// </summary>
        [JsonConstructor]
        public User(Guid guid)
        {
            Guid = guid == Guid.Empty ? Guid.NewGuid() : guid;
        }

        [JsonProperty]
        public Guid Guid { get; }

        [JsonProperty]
        public string Name { get => m_name; set => SetProperty(value, ref m_name); }

        [JsonProperty]
        public AccessLevel HighestAccessLevel { get => m_highestAccessLevel; set => SetProperty(value, ref m_highestAccessLevel); }

        [JsonProperty]
        public AccessLevel DefaultAccessLevel { get => m_defaultAccessLevel; set => SetProperty(value, ref m_defaultAccessLevel); }

        [JsonProperty]
        public bool IsNoahUser { get => m_isNoahUser; set => SetProperty(value, ref m_isNoahUser); }

        [JsonProperty]
        public bool IsOtoAccessUser { get => m_isOtoAccessUser; set => SetProperty(value, ref m_isOtoAccessUser); }

        [JsonProperty]
        public bool Hidden { get => m_hidden; set => SetProperty(value, ref m_hidden); }

        /// <summary>
        /// Holds the encrypted text, or empty for no password; the private setter lets the JSON
        /// reader restore it.
        /// </summary>
        [JsonProperty]
        public string Password { get; private set; } = string.Empty;

        /// <summary>An empty password is kept empty: the user logs in without one.</summary>
        public void SetPassword(string password)
        {
            // Encrypted with the user's key. VerifyPassword re-encrypts the typed password and
            // compares the texts, so this relies on one password and key always giving the same
            // text.
            Password = string.IsNullOrEmpty(password) ? string.Empty : SuiteProps.EncryptString(password, EncryptorTransform);
            OnPropertyChanged(nameof(Password));
        }

        public bool VerifyPassword(string password, bool encryptedPassword)
        {
            // A password given already encrypted is compared as stored text, with null counting as
            // empty.
            if (encryptedPassword)
                return (password ?? string.Empty) == Password;
            // If either side is empty, they match only when both are: a user without a password
            // accepts only an empty entry, and a user with one never does.
            if (string.IsNullOrEmpty(password) || string.IsNullOrEmpty(Password))
                return string.IsNullOrEmpty(password) && string.IsNullOrEmpty(Password);
            return SuiteProps.EncryptString(password, EncryptorTransform) == Password;
        }

        /// <summary>
        /// The key is the user's id as 32 hex digits without hyphens, so a stored password matches
        /// only under the same id.
        /// </summary>
        public ICryptoTransform EncryptorTransform => SuiteProps.CreateCryptoTransform(Guid.ToString("N"), true);

        public ICryptoTransform DecryptorTransform => SuiteProps.CreateCryptoTransform(Guid.ToString("N"), false);

        public override string ToString() => Name;
    }

    /// <summary>The shared account policy, kept with the users.</summary>
    public class AccessSettings : IAccessSettings
    {
        public bool AutoLogin { get; set; }
        public int MinimumPasswordLength { get; set; }
        /// <summary>
        /// A value of zero or less turns the lockout off; see CheckPassword.
        /// </summary>
        public int LockoutAttempts { get; set; } = 5;
        /// <summary>Seconds a name stays locked after too many wrong passwords.</summary>
        public int LockoutDelay { get; set; } = 30;
        public AccessLevel HighestNoahAccessLevel { get; set; } = AccessLevel.Administrator;
        public AccessLevel DefaultNoahAccessLevel { get; set; } = AccessLevel.User;
    }

    /// <summary>
    /// The program's users, who is logged in and at which access level. The accounts are kept
    /// encrypted in the common settings folder; the first start makes an administrator without
    /// a password, whom the last-user login picks up.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class AccessManager : PropertyChangeHelper, IAccessManager
    {
        private readonly string m_path;
        private readonly IConfiguration m_configuration;
        /// <summary>
        /// Per name, matched without regard to case: the count of wrong passwords and the time of
        /// the last one. Kept in memory only, so the counts start again with the program.
        /// </summary>
        private readonly Dictionary<string, (int Count, DateTime Time)> m_failedLogins = new Dictionary<string, (int, DateTime)>(StringComparer.OrdinalIgnoreCase);
        private IUser m_currentUser;
        private AccessLevel m_currentAccessLevel;
        private AccessLevel m_highestAccessLevel;
        private bool m_canEditAccessLevels;

        public AccessManager(IConfiguration configuration)
        {
            m_configuration = configuration;
            m_path = Path.Combine(configuration.CommonSettingsPath, "Users.cjson");
            // An existing file is read into this object with the configuration's decryptor before
            // the list below is made from the stored users.
            if (File.Exists(m_path))
                JsonTools.Load(this, m_path, configuration.DecryptorTransform);
            // Users is a second collection beside StoredUsers. CreateUser and DeleteUser change
            // both, and only StoredUsers is written to the file.
            m_users = new ObservableCollection<IUser>(StoredUsers);
            if (!StoredUsers.Any())
            {
                // On first start this makes an administrator without a password and marks it as
                // the last user, so LoginLastUser logs in without asking. CreateUser saves the
                // user; the Save below also stores the last user.
                CreateUser("Administrator", null, string.Empty, AccessLevel.Administrator, AccessLevel.Administrator);
                LastUserGuid = StoredUsers[0].Guid;
                Save();
            }
        }

        /// <summary>
        /// Serialized as concrete User objects so the reader can rebuild them through the JSON
        /// constructor.
        /// </summary>
        [JsonProperty("Users")]
        private List<User> StoredUsers { get; set; } = new List<User>();

        [JsonProperty("LastUser")]
        private Guid LastUserGuid { get; set; }

        [JsonProperty("Settings")]
        private AccessSettings StoredSettings { get; set; } = new AccessSettings();

        private readonly IObservableCollection<IUser> m_users;

        public IObservableCollection<IUser> Users => m_users;

        public IUser CurrentUser => m_currentUser;

        public IUser LastUser => Users.FirstOrDefault(u => u.Guid == LastUserGuid);

        public AccessLevel CurrentAccessLevel => m_currentAccessLevel;

        public AccessLevel HighestAccessLevel => m_highestAccessLevel;

        /// <summary>The levels the logged-in user may work at: up to the highest one.</summary>
        public List<AccessLevel> AvailableAccessLevels => Enum.GetValues(typeof(AccessLevel)).Cast<AccessLevel>().Distinct().Where(l => l <= m_highestAccessLevel).ToList();

        public bool CanEditAccessLevels
        {
            get => m_canEditAccessLevels;
            set => SetProperty(value, ref m_canEditAccessLevels);
        }

        public IAccessSettings AccessSettings => StoredSettings;

        public IUser CreateUser(string name, Guid? guid = null, string password = "", AccessLevel highestAccess = AccessLevel.User, AccessLevel defaultAccess = AccessLevel.User, bool show = true)
        {
            // The default level is passed through Min with the highest one, and show false makes
            // the user hidden. Names are not checked for duplicates, and CheckPassword finds the
            // first user of a name.
            var user = new User(guid ?? Guid.Empty) { Name = name, HighestAccessLevel = highestAccess, DefaultAccessLevel = defaultAccess.Min(highestAccess), Hidden = !show };
            user.SetPassword(password);
            StoredUsers.Add(user);
            Users.Add(user);
            Save();
            return user;
        }

        /// <summary>
        /// Logs the named user in. After LockoutAttempts wrong passwords the name is refused for
        /// LockoutDelay seconds.
        /// </summary>
        public bool ChangeUser(string userName, string password)
        {
            var user = CheckPassword(userName, password);
            if (user == null)
                return false;
            Login(user);
            return true;
        }

        /// <summary>The named user when the password is right and the name is not locked; counts wrong passwords.</summary>
        private IUser CheckPassword(string userName, string password)
        {
            // An unknown name returns null without counting a failure.
            var user = Users.FirstOrDefault(u => u.Name == userName);
            if (user == null)
                return null;

            // With 5 attempts and 30 seconds: after the fifth wrong password, every try in the
            // next 30 seconds is refused without checking the password or changing the count.
            // After that the password is checked again, and another wrong one makes the count 6
            // with a new time, locking the name again at once.
            if (m_failedLogins.TryGetValue(userName, out var failed) && AccessSettings.LockoutAttempts > 0 &&
                failed.Count >= AccessSettings.LockoutAttempts && DateTime.Now - failed.Time < TimeSpan.FromSeconds(AccessSettings.LockoutDelay))
                return null;

            if (!user.VerifyPassword(password, false))
            {
                // A name with no entry gets the default pair, so its first failure counts as 1.
                m_failedLogins[userName] = (failed.Count + 1, DateTime.Now);
                return null;
            }

            m_failedLogins.Remove(userName);
            return user;
        }

        public bool ChangeUser(Guid guid)
        {
            var user = Users.FirstOrDefault(u => u.Guid == guid);
            if (user == null)
                return false;
            Login(user);
            return true;
        }

        /// <summary>
        /// Edits are made on the user object itself. This only saves them and, for the logged-in
        /// user, takes on the new highest level and lowers the current level to it if the current
        /// one is now above it.
        /// </summary>
        public bool ModifyUser(IUser user)
        {
            if (!Users.Contains(user))
                return false;
            Save();
            if (user == m_currentUser)
            {
                SetLevels(user.HighestAccessLevel, m_currentAccessLevel.Min(user.HighestAccessLevel));
                OnPropertyChanged(nameof(CurrentUser));
            }
            return true;
        }

        public bool DeleteUser(IUser user)
        {
            // The logged-in user cannot be deleted; the stored copy is removed by id.
            if (user == null || user == m_currentUser || !Users.Remove(user))
                return false;
            StoredUsers.RemoveAll(u => u.Guid == user.Guid);
            Save();
            return true;
        }

        /// <summary>Logs the last user in without asking: one without a password, or any when auto login is on.</summary>
        public bool LoginLastUser() => LastUser != null && (AccessSettings.AutoLogin || LastUser.VerifyPassword(string.Empty, false)) && ChangeUser(LastUser.Guid);

        /// <summary>
        /// Any level up to the highest is allowed, including one below the user's default; nothing
        /// is saved.
        /// </summary>
        public bool TryToSetAccessLevel(AccessLevel accessLevel)
        {
            if (m_currentUser == null || accessLevel > m_highestAccessLevel)
                return false;
            SetLevels(m_highestAccessLevel, accessLevel);
            return true;
        }

        /// <summary>
        /// Takes the rights of another user (by name and password) for the logged-in user, up to
        /// that user's highest level.
        /// </summary>
        public bool Elevate(string userName, string password)
        {
            // A wrong password here counts toward that name's lockout, as it does at login.
            var user = CheckPassword(userName, password);
            if (user == null)
                return false;
            if (m_currentUser == null)
            {
                Login(user);
                return true;
            }
            // Each level is raised to the other user's highest where that is higher, and never
            // lowered; the logged-in user and the last user stay the same, and nothing is saved.
            // For example, a user at User level with User as highest who elevates with an
            // administrator gets Administrator for both levels.
            var highest = user.HighestAccessLevel > m_highestAccessLevel ? user.HighestAccessLevel : m_highestAccessLevel;
            SetLevels(highest, user.HighestAccessLevel > m_currentAccessLevel ? user.HighestAccessLevel : m_currentAccessLevel);
            return true;
        }

        public void Save()
        {
            FileHelper.CreateDirectory(Path.GetDirectoryName(m_path));
            JsonTools.Save(this, m_path, m_configuration.EncryptorTransform);
        }

        public void Dispose() => Save();

        private void Login(IUser user)
        {
            // The user is saved as the last user before listeners hear of it. The CurrentUser
            // notification goes out before the levels change, so its listeners still see the old
            // levels.
            m_currentUser = user;
            LastUserGuid = user.Guid;
            Save();
            OnPropertyChanged(nameof(CurrentUser));
            OnPropertyChanged(nameof(LastUser));
            SetLevels(user.HighestAccessLevel, user.DefaultAccessLevel.Min(user.HighestAccessLevel));
        }

        private void SetLevels(AccessLevel highest, AccessLevel current)
        {
            // Notifications go out only for values that change; AvailableAccessLevels follows the
            // highest level.
            if (m_highestAccessLevel != highest)
            {
                m_highestAccessLevel = highest;
                OnPropertyChanged(nameof(HighestAccessLevel));
                OnPropertyChanged(nameof(AvailableAccessLevels));
            }
            if (m_currentAccessLevel != current)
            {
                m_currentAccessLevel = current;
                OnPropertyChanged(nameof(CurrentAccessLevel));
            }
        }
    }
}
