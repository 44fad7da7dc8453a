using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Common.Interfaces.Enums;


namespace Common.Interfaces.Access
{
/// <summary>
/// User Account settings.
/// </summary>
public interface IUser : INotifyPropertyChanged
{
	/// <summary>
	/// GUID used to indentify each individual user
	/// </summary>
	Guid Guid { get; }

	/// <summary>
	/// The login name.
	/// </summary>
	string Name { get; set; }

	/// <summary>
	/// The (initial) highest accesslevel for this user.
	/// </summary>
	AccessLevel HighestAccessLevel { get; set; }

	/// <summary>
	/// The (initial) default access level beeing used
	/// </summary>
	AccessLevel DefaultAccessLevel { get; set; }

	/// <summary>
	/// The user is NOAH user or OtoAccess user
	/// </summary>
	bool IsNoahUser { get; set; }

	/// <summary>
	/// The user is OtoAccess user or NOAH user
	/// </summary>
	bool IsOtoAccessUser { get; set; }

	/// <summary>
	/// Indicates if user is to be hidden and cant be selected through UI
	/// </summary>
	bool Hidden { get; set; }

	/// <summary>
	///  This will return the password in encrypted format.
	/// To decrypt the password use decryptor function from ITransformWrapper interface
	/// </summary>
	string Password { get; }

	/// <summary>
	/// Sets a clear text password in the internal storage in encrypted format
	/// This should only be called if the password has changed
	/// </summary>
	/// <param name="password"></param>
	void SetPassword(string password);

	/// <summary>
	/// The encryptedPassword flag tells whether the password passed in is already in stored,
	/// encrypted form.
	/// </summary>
	bool VerifyPassword(string password, bool encryptedPassword);

	/// <summary>
	/// This will give you the way to encrypt any string you want based on the user specific key and IV.
	/// Use keys wisely - this can sometimes be decrypt by the user.
	/// This uses the symmetric AES cipher - add more if needed
	/// </summary>
	ICryptoTransform EncryptorTransform { get; }

	/// <summary>
	/// This will give you the way to decrypt any string you want based on the user specific key and IV.
	/// Use keys wisely - this can sometimes be decrypt by the user.
	/// This uses the symmetric AES cipher - add more if needed
	/// </summary>
	ICryptoTransform DecryptorTransform { get; }
}
}
