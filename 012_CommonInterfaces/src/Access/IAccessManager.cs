using System;
using System.Collections.Generic;
using System.ComponentModel;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.Interfaces.Access
{
/// <summary>
/// Holds user accounts, the logged-in user and access levels; it raises change notifications and
/// must be disposed.
/// </summary>
public interface IAccessManager : INotifyPropertyChanged, IDisposable
{
	/// <summary>
	/// Current list of users.
	/// </summary>
	IObservableCollection<IUser> Users { get; }

	/// <summary>
	/// Create new user and save it to the list ob users.
	/// </summary>
	IUser CreateUser(string name, Guid? guid = null, string password = "", AccessLevel highestAccess = AccessLevel.User, AccessLevel defaultAccess = AccessLevel.User, bool show = true);

	/// <summary>
	/// The current user.
	/// </summary>
	IUser CurrentUser { get; }

	/// <summary>
	/// Last (stored) user.
	/// </summary>
	IUser LastUser { get; }

	/// <summary>
	/// Change user, use data from user data provider to authorize
	/// </summary>
	bool ChangeUser(string userName, string password);

	/// <summary>
	/// Change user, use guid to identify user and dataprovider to authorize
	/// </summary>
	bool ChangeUser(Guid guid);

	/// <summary>
	/// Change (modify) the given user.
	/// </summary>
	bool ModifyUser(IUser user);

	/// <summary>
	/// Remove the given user from user list.
	/// </summary>
	bool DeleteUser(IUser user);

	/// <summary>
	/// Force last user to perform login.
	/// </summary>
	bool LoginLastUser();

	/// <summary>
	/// Access level of the current user.
	/// </summary>
	AccessLevel CurrentAccessLevel { get; }

	/// <summary>
	/// Highest access level across all users.
	/// </summary>
	AccessLevel HighestAccessLevel { get; }

	/// <summary>
	/// All available access levels.
	/// </summary>
	List<AccessLevel> AvailableAccessLevels { get; }

	/// <summary>
	/// Enables/Disables the access level combobox.
	/// </summary>
	bool CanEditAccessLevels { get; set; }

	/// <summary>
	/// Set the access level for the current user.
	/// </summary>
	bool TryToSetAccessLevel(AccessLevel accessLevel);

	/// <summary>
	/// Access manager common settings.
	/// </summary>
	IAccessSettings AccessSettings { get; }

	/// <summary>
	/// Save application access settings.
	/// </summary>
	void Save();

	/// <summary>
	/// Log in as another user by name and password; returns whether it succeeded.
	/// </summary>
	bool Elevate(string userName, string password);
}

/// <summary>
/// Shared account policy: auto login, password length, lockout, and the highest and default Noah
/// access levels.
/// </summary>
public interface IAccessSettings
{
	bool AutoLogin { get; set; }
	int MinimumPasswordLength { get; set; }
	int LockoutAttempts { get; set; }
	int LockoutDelay { get; set; }
	AccessLevel HighestNoahAccessLevel { get; set; }
	AccessLevel DefaultNoahAccessLevel { get; set; }
}
}
