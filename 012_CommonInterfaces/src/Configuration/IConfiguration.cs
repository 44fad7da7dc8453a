using System;
using System.Collections.Generic;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;

namespace Common.Interfaces.Configuration
{
/// <summary>
/// Application-wide identity, version, paths, branding, launch flags and crypto transforms.
/// </summary>
public interface IConfiguration
{

	/// <summary>
	/// This methods returns a GUID that's is linked to the machine it's on
	/// </summary>
	Guid MachineGuid { get; }

	/// <summary>
	/// Methods returns name and title of the company
	/// </summary>
	string CompanyName { get; }

	/// <summary>
	/// Program title as displayed in sw - can include ALL modules
	/// </summary>
	string ProgramTitle { get; }

	/// <summary>
	/// Program name as used for file storage and such - typical for a single module
	/// </summary>
	string ProgramName { get; }

	/// <summary>
	/// Unique identifier of program: This is used when serializing and from other
	/// parties to identify the data as belonging to this program.
	/// </summary>
	string ProgramKey { get; }

	/// <summary>
	/// Unique identifier of protected program data: This is used when serializing and from other
	/// parties to identify the data as belonging to this program.
	/// </summary>
	string DataKey { get; }

	/// <summary>
	/// Registry key for this application
	/// </summary>
	string RegistryKey { get; }

	/// <summary>
	/// Version of the system in triple format
	/// </summary>
	Version Version { get; }

	/// <summary>
	/// Global build identifier
	/// </summary>
	Guid BuildId { get; }

	/// <summary>
	/// Release channel: release | beta
	/// </summary>
	ReleaseChannel ReleaseChannel { get; }

	/// <summary>
	/// True for a build that is not a release (a pre-release, beta, alpha or internal build)
	/// </summary>
	bool IsPreRelease { get; }

	/// <summary>
	/// Formatted version string.
	/// </summary>
	string VersionText { get; }

	/// <summary>
	/// Semantic version string: (major.minor.build[-release][+branch])
	/// </summary>
	string VersionTextFull { get; }

	/// <summary>
	/// Copyright string, to be set on top-level window(s)
	/// </summary>
	string Copyright { get; }

	/// <summary>
	/// Culture set by application
	/// </summary>
	string Culture { get; set; }

	/// <summary>
	/// The path where this assembly is located.
	/// vA Config: set by application (optional), defaults to ProgramPath (this one)
	/// </summary>
	string InstallPath { set; get; }

	/// <summary>
	/// Return the path where this assembly is located with a possible 'Hardware' subpath
	/// appended
	/// </summary>
	string ProgramPath { get; }

	/// <summary>
	///  Return the home path
	/// </summary>
	string HomePath { get; }

	/// <summary>
	/// Return the company's data path
	/// </summary>
	string CompanyDataPath { get; }

	/// <summary>
	/// Return the data path (shared by all apps provided by the same company
	/// </summary>
	string DataPath { get; }


	/// <summary>
	/// Return the storage path (special case for OtoAccess)
	/// </summary>
	string StoragePath { get; }

	/// <summary>
	/// Data folder
	/// </summary>
	string ProtectedDataPath { get; }

	/// <summary>
	/// Protected setup settings
	/// </summary>
	string ProtectedSettingsPath { get; }

	/// <summary>
	/// Available for all users
	/// </summary>
	string CommonSettingsPath { get; }

	/// <summary>
	/// Returns the user settings path, this will be user folder based on the way a users account is setup
	/// </summary>
	string UserSettingsPath { get; }

	/// <summary>
	/// Returns the default settings path
	/// </summary>
	string DefaultSettingsPath { get; }

	/// <summary>
	/// Returns the settings path for default instance as set by OEM
	/// </summary>
	string OemDefaultSettingsPath { get; }

	/// <summary>
	/// Error Log
	/// </summary>
	string ErrorLogPath { get; }

	/// <summary>
	/// Language translation files
	/// </summary>
	string LanguagesPath { get; }

	/// <summary>
	/// Audio tracks
	/// </summary>
	string AudioTracksPath { get; }

	/// <summary>
	/// Cached audio tracks
	/// </summary>
	string CachedAudioTracksPath { get; }

	/// <summary>
	/// Gets the application icon.
	/// </summary>
	System.Drawing.Icon ApplicationIcon { get; }

	/// <summary>
	/// Get title bar icon graphics.
	/// </summary>
	System.Windows.UIElement TitleBarIcon { get; }

	/// <summary>
	/// Get title bar logo graphics.
	/// </summary>
	System.Windows.UIElement LogoIcon { get; }

	/// <summary>
	///  Manufacturer url (no 'https' but 'www')
	/// </summary>
	string ManufacturerUrl { get; }

	/// <summary>
	/// Technical Support url (no 'https' but 'www')
	/// </summary>
	string TechnicalSupportUrl { get; }

	/// <summary>
	/// Hearscan configuration: List of Noah modules to exclude
	/// </summary>
	IList<ModuleId> ExcludedModules { get; }

	/// <summary>
	/// Hearscan configuration: List of tests to exclude
	/// </summary>
	IList<TestId> ExcludedTests { get; }

	/// <summary>
	/// Noah Vendor Id.
	/// </summary>
	short NoahVendorId { get; }

	/// <summary>
	/// Noah Module Id.
	/// </summary>
	short NoahModuleId { get; }

	/// <summary>
	/// Noah module name.
	/// </summary>
	string NoahModuleName { get; }

	/// <summary>
	///Path to Noah Icon Module folder.
	/// </summary>
	string NoahIconModulePath { get; }

	/// <summary>
	///Settings Manager: Load, Save or delete setup parameters
	/// </summary>
	ISettingsManager SettingsManager { get; }

	/// <summary>
	/// Command line option: Show GUI or not
	/// </summary>
	bool ShowWindow { get; set; }

	/// <summary>
	/// A globally unique Id to tag data belonging to one application during import/export
	/// </summary>
	string GlobalUniqueId { get; }

	/// <summary>
	/// This will give the way to encrypt any string based on the OEM communication key and IV.
	/// Note that this OEM communication key and IV length needs to be 16 chars each.
	/// Use keys wisely - this can sometimes be decrypt by the user.
	/// </summary>
	System.Security.Cryptography.ICryptoTransform EncryptorTransform { get; }

	/// <summary>
	/// This will give the way to decrypt any string based on the OEM communication key and IV.
	/// Note that this OEM communication key and IV length needs to be 16 chars each.
	/// Use keys wisely - this can sometimes be decrypt by the user.
	/// </summary>
	System.Security.Cryptography.ICryptoTransform DecryptorTransform { get; }

	/// <summary>
	/// This will reflect the command line option of 'hide ui'
	/// It can further switch OA user to NOAH mode and vice versa
	/// </summary>
	bool IsUiHidden { get; set; }

	/// <summary>
	/// Tells if the application is launched from NOAH (or from OTO Access Server/Client) or not
	/// </summary>
	bool IsLaunchedByNoah { get; }

	/// <summary>
	/// Command line option: Open OtoAccess or not
	/// </summary>
	bool IsLaunchedByOtoAccess { get; set; }

	/// <summary>
	/// Native handle of the main window, set by the application.
	/// </summary>
	IntPtr MainWindowHandle { get; set; }

	/// <summary>
	/// Optional name of OEM
	/// </summary>
	string OEM { get; }

	/// <summary>
	/// Runtime flag
	/// </summary>
	bool IsDemoMode { get; }
}
}
