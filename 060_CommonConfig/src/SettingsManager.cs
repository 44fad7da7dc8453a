/*
 * Loads, caches and saves settings objects as JSON files, some shared by all users and some per
 * user, and merges shipped default files into them when those defaults are new or changed.
 * GetSetting looks in a cache keyed by file name; on a miss, LoadGenericSetting reads the
 * defaults, merges the stored file over them, fills the object and caches it. NeedDefaults
 * compares each default file's write time with a recorded date, so defaults are merged only when
 * they changed, and Save later writes those dates. Load switches the user by saving the
 * user-specific settings and refilling the same instances from the new user's files, so holders
 * keep their references.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using Common.Config.Attributes;
using Common.Config.TestSettings;
using Common.Interfaces.Access;
using Common.Interfaces.Configuration;
using Common.Interfaces.Setup;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Common.Config
{
	public class SettingsManager : ISettingsManager
	{
		private readonly IConfiguration m_configuration;
		/// <summary>
		/// Enums are written and read as names; these converters apply to every load and save, and
		/// a Settings object's own converters are added after them.
		/// </summary>
		private readonly List<JsonConverter> m_converters = new List<JsonConverter> { new StringEnumConverter() };
		private readonly SettingsAccessLevelManager m_settingsAccessLevelManager;
		/// <summary>
		/// Cache keyed by file name with extension, for example "Foo.cjson"; GetSetting searches it
		/// by exact type instead.
		/// </summary>
		private readonly Dictionary<string, ISettings> m_settings = new Dictionary<string, ISettings>();

		/// <summary>
		/// Maps a common default file name to the write time last merged; filled lazily through
		/// DefaultSettingsDates.
		/// </summary>
		private Dictionary<string, DateTime> m_defaultSettingsDates;
		/// <summary>
		/// Same map for the current user, cleared and reread on each Load.
		/// </summary>
		private Dictionary<string, DateTime> m_userDefaultSettingsDates;
		/// <summary>
		/// Set by NeedDefaults when a date is recorded; Save writes the date file only when its
		/// flag is set, then clears it.
		/// </summary>
		private bool m_defaultSettingsDatesChanged;
		private bool m_userDefaultSettingsDatesChanged;
		private IUser m_user;

		/// <summary>
		/// These switches are static, so they act on every instance; UseAccessLevels is read only
		/// in the constructor and must be set before one is built.
		/// </summary>
		public static bool UseAccessLevels = true;
		public static bool UseDefaultDates = true;
		private const string DefaultSettingsDatesFile = "DefaultSettingsDates.cjson";

		public SettingsManager(IConfiguration configuration)
		{
			SeldavexServiceProvider.Register<ISettingsManager>(this);
			m_configuration = configuration;

			if (UseAccessLevels)
			{
				m_settingsAccessLevelManager = new SettingsAccessLevelManager(Path.Combine(m_configuration.CommonSettingsPath, "AccessLevel.cjson"), m_configuration);
				SeldavexServiceProvider.Register<ISettingsAccessLevelManager>(m_settingsAccessLevelManager);
			}
		}

		/// <summary>
		/// The field is assigned before LoadJson receives this property, so the nested get returns
		/// the new empty map and does not recurse; with no date file the map stays empty and every
		/// default counts as changed.
		/// </summary>
		private Dictionary<string, DateTime> DefaultSettingsDates
		{
			get
			{
				// ReSharper disable once InvertIf
				if (m_defaultSettingsDates == null)
				{
					m_defaultSettingsDates = new Dictionary<string, DateTime>();
					if (File.Exists(Path.Combine(m_configuration.CommonSettingsPath, DefaultSettingsDatesFile)))
						LoadJson(Path.Combine(m_configuration.CommonSettingsPath, DefaultSettingsDatesFile), DefaultSettingsDates, m_configuration.DecryptorTransform);
				}
				return m_defaultSettingsDates;
			}
		}

		public bool IsReadOnly { get; set; }

		internal IConfiguration Configuration => m_configuration;

		internal List<JsonConverter> Converters => m_converters;

		internal IUser User => m_user;

		public void Load(IUser user)
		{
			// The same user, or null again, changes nothing.
			if (m_user == user)
				return;

			// The user's own settings are kept for the user before and read again for the new one.
			var userSettings = m_settings.Where(s => s.Value.GetType().IsDefined(typeof(UserSpecificAttribute))).ToList();
			// Each user-specific setting is written under its cache key while m_user is still the
			// previous user; SaveSetting writes nothing for a null user or an empty Guid.
			foreach (var setting in userSettings)
			{
				SaveSetting(setting.Value, setting.Key);
				m_settings.Remove(setting.Key);
			}

			m_user = user;
			// With a null user, the user-specific settings stay out of the cache, and a later
			// GetSetting creates new instances.
			if (m_user == null)
				return;

			var path = Path.Combine(m_configuration.UserSettingsPath, user.Guid.ToString().ToUpper());
			// No directory is made for the empty Guid, matching SaveSetting, which never writes
			// for it.
			if (!Directory.Exists(path) && user.Guid != Guid.Empty)
				FileHelper.CreateDirectory(path, false);

			if (UseDefaultDates)
			{
				if (m_userDefaultSettingsDates == null)
					m_userDefaultSettingsDates = new Dictionary<string, DateTime>();
				else
					m_userDefaultSettingsDates.Clear();

				if (File.Exists(Path.Combine(path, DefaultSettingsDatesFile)))
					LoadJson(Path.Combine(path, DefaultSettingsDatesFile), m_userDefaultSettingsDates, user.DecryptorTransform);
			}

			// Each object and its child settings keep their holders: they are set back to their fresh values, then the new user's file is read into them.
			foreach (var setting in userSettings)
			{
				var converters = (setting.Value as Settings)?.Converters;
				// A new instance is serialized only to obtain its fresh values as JSON; reading
				// them into the existing object resets it, with lists replaced and child settings
				// filled in place by ChildSettingsResolver.
				var fresh = JsonConvert.SerializeObject(Activator.CreateInstance(setting.Value.GetType()), new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto, Converters = m_converters.Concat(converters ?? new JsonConverter[0]).ToList() });
				LoadJsonFromText(fresh, setting.Value, converters);
				// With no file name, the cache key comes from the type and the new user's
				// extension, so the object goes back into the cache under that key.
				LoadSetting(setting.Value);
			}
		}

		public T GetSetting<T>() where T : class
		{
			// Only the exact type matches, not a subclass; on a miss the setting is loaded and
			// cached.
			var setting = (T)m_settings.Values.FirstOrDefault(n => n.GetType() == typeof(T));
			if (setting == null)
				setting = LoadGenericSetting<T>();
			return setting;
		}

		private string ReadDefaultSetting<T>()
		{
			// Returns null when the file is missing or cannot be read; the data folder's copy is
			// tried before the default settings folder.
			string _ReadDefaultSettings(string name)
			{
				try
				{
					var path = Path.Combine(m_configuration.DataPath, "DefaultSettings", name + ".cjson");
					if (!File.Exists(path))
						path = Path.Combine(m_configuration.DefaultSettingsPath, name + ".cjson");
					if (File.Exists(path))
					{
						var defaultStreamReader = CryptoFileHelper.CreateStreamReader(path, m_configuration.DecryptorTransform);
						return defaultStreamReader.ReadToEnd();
					}
				}
				catch
				{
					// ignored
				}
				return null;
			}

			var type = typeof(T);
			var settingsDefaults = _ReadDefaultSettings(type.Name);
			
			// The culture-specific file wins and the region file is only a fallback; the one found
			// is merged over the plain defaults.
			var localizedSettingsDefaults = _ReadDefaultSettings(Path.Combine(CultureProps.CultureCode, type.Name));
			if (string.IsNullOrEmpty(localizedSettingsDefaults))
				localizedSettingsDefaults = _ReadDefaultSettings(Path.Combine(CultureProps.RegionCode, type.Name));
			if (localizedSettingsDefaults != null)
			{
				var settings = JObject.Parse(settingsDefaults);
				var localizedSettings = JObject.Parse(localizedSettingsDefaults);
				// Arrays are replaced and nulls ignored: base {"A":1,"L":[1,2]} merged with
				// {"A":null,"L":[3]} gives {"A":1,"L":[3]}.
				settings.Merge(localizedSettings, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace, MergeNullValueHandling = MergeNullValueHandling.Ignore });
				return settings.ToString(Formatting.Indented);
			}
			return settingsDefaults;
		}

		private bool LoadSetting(ISettings settings, string fileName = null)
		{
			// Reflection calls the generic loader with the object's runtime type and passes the
			// instance itself, so it is filled in place; the result is false only when the call
			// yields null.
			object t = GetType().GetMethod("LoadGenericSetting", BindingFlags.Instance | BindingFlags.NonPublic)?.MakeGenericMethod(settings.GetType())?.Invoke(this, new object[] { settings, fileName });
			return t != null;
		}

		/// <summary>
		/// The extension of a user's settings files: plain .json for a user without a decryptor,
		/// else .cjson, as for the common settings.
		/// </summary>
		internal static string SettingsFileExtension(IUser user) => user != null && user.DecryptorTransform == null ? ".json" : ".cjson";

		/// <summary>
		/// When settings is null the cached instance for fileName is reused if there is one, else a
		/// new one is created; the object is filled from the stored file, merged over changed
		/// defaults, or from the defaults alone, and then cached.
		/// </summary>
		private T LoadGenericSetting<T>(T settings = null, string fileName = null) where T : class
		{
			var isUserSpecific = typeof(T).IsDefined(typeof(UserSpecificAttribute));
			if (fileName == null)
			{
				// For a type Foo, a user without a decryptor gives "Foo.json"; any other user, or
				// a shared setting, gives "Foo.cjson".
				fileName = typeof(T).Name + (isUserSpecific ? SettingsFileExtension(m_user) : ".cjson");
			}

			JObject settingsDefaults = null;
			// Defaults are parsed only when NeedDefaults reports them new or changed; otherwise
			// the stored file is read alone.
			if (NeedDefaults<T>(fileName))
			{
				var jsonText = ReadDefaultSetting<T>();
				if (!string.IsNullOrEmpty(jsonText))
					settingsDefaults = JObject.Parse(jsonText);
			}

			if (settings == null)
			{
				if (m_settings.TryGetValue(fileName, out var settings2))
					settings = (T)settings2;
				else
					settings = Activator.CreateInstance<T>();
			}

			var converters = (settings as Settings)?.Converters;

			// A user-specific setting with no user reads no file, yet is still cached below with
			// whatever values it holds.
			if (!isUserSpecific || m_user != null)
			{
				string path;
				if (isUserSpecific)
					path = Path.Combine(m_configuration.UserSettingsPath, m_user.Guid.ToString().ToUpper(), fileName);
				else
					path = Path.Combine(m_configuration.CommonSettingsPath, fileName);
				if (File.Exists(path))
				{
					try
					{
						using (var currentStreamReader = CryptoFileHelper.CreateStreamReader(path, isUserSpecific ? m_user.DecryptorTransform : m_configuration.DecryptorTransform))
						{
							var jsonText = currentStreamReader.ReadToEnd();
							if (settingsDefaults != null)
							{
								var currentSettings = JObject.Parse(jsonText);
								// Stored values override the defaults, while keys found only in
								// the defaults are added, so new default entries reach existing
								// files.
								settingsDefaults.Merge(currentSettings, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace, MergeNullValueHandling = MergeNullValueHandling.Ignore });
								jsonText = settingsDefaults.ToString(Formatting.Indented);
							}
							LoadJsonFromText(jsonText, settings, converters);
						}
						if (settingsDefaults != null)
							SaveSetting<T>(settings, fileName); // save merged result
					}
					catch (Exception e)
					{
						// assume parsing failure, overwrite file
						ProcessLoadError(e, fileName);
						try
						{
							// reload defaults
							settings = Activator.CreateInstance<T>();
							var jsonText = ReadDefaultSetting<T>();
							if (!string.IsNullOrEmpty(jsonText))
								LoadJsonFromText(jsonText, settings, converters);
						}
						catch
						{
						}
					}
				}
				else
				{
					// no file, just load defaults
					try
					{
						var jsonText = ReadDefaultSetting<T>();
						if (!string.IsNullOrEmpty(jsonText))
							LoadJsonFromText(jsonText, settings, converters);
					}
					catch (Exception e)
					{
						ProcessLoadError(e, fileName);
					}
				}
			}

			// A new or replaced instance takes over the cache entry, so GetSetting returns it from
			// now on.
			if (m_settings.TryGetValue(fileName, out var cached))
			{
				if ((object)cached != settings)
					m_settings[fileName] = (ISettings)settings;
			}
			else
				m_settings.Add(fileName, (ISettings)settings);

			return settings;
		}

		private void ProcessLoadError(Exception e, string fileName = null)
		{
			// Both branches log the exception and show a message; only the text differs.
			if (fileName != null)
			{
				ErrorLogger.Log(nameof(SettingsManager), new[] {
					"File: " + fileName + "\n" + e
				});

				SuiteProps.ErrorMessageBox("Cannot parse file " + fileName + ", settings will be reset");
			}
			else
			{
				ErrorLogger.Log(nameof(SettingsManager), new[] { e.ToString() });

				SuiteProps.ErrorMessageBox("Cannot parse default settings\n" + e.Message);
			}
		}

		/// <summary>
		/// Returns true when a default file with this name exists and is new or changed since its
		/// recorded date, recording the new date as it does; for a user-specific type with no user
		/// or the empty Guid it is true whenever the file exists, and any exception yields false.
		/// </summary>
		private bool NeedDefaults<T>(string fileName)
		{
			// try/catch for exceptions when file is locked by windows (and maybe other programs)
			try
			{
				var path = Path.Combine(m_configuration.DataPath, "DefaultSettings", fileName);
				if (!File.Exists(path))
					path = Path.Combine(m_configuration.DefaultSettingsPath, fileName);
				if (!File.Exists(path))
					return false;

				// Recorded 10:00 and the file now written at 11:00 gives true, and 11:00 is
				// stored, so the next call returns false.
				var lastWrite = File.GetLastWriteTime(path);
				if (typeof(T).IsDefined(typeof(UserSpecificAttribute)))
				{
					if (m_user == null || m_user.Guid == Guid.Empty)
						return true;
					// For user-specific types, dates are kept only when UseDefaultDates is on and
					// the map exists; otherwise this branch returns false.
					if (UseDefaultDates && m_userDefaultSettingsDates != null
						&& (!m_userDefaultSettingsDates.ContainsKey(fileName) || !(m_userDefaultSettingsDates[fileName].Equals(lastWrite))))
					{
						if (m_userDefaultSettingsDates.ContainsKey(fileName))
							m_userDefaultSettingsDates[fileName] = lastWrite;
						else
							m_userDefaultSettingsDates.Add(fileName, lastWrite);
						m_userDefaultSettingsDatesChanged = true;
						return true;
					}
				}
				else
				{
					if (!DefaultSettingsDates.ContainsKey(fileName) || !(DefaultSettingsDates[fileName].Equals(lastWrite)))
					{
						if (DefaultSettingsDates.ContainsKey(fileName))
							DefaultSettingsDates[fileName] = lastWrite;
						else
							DefaultSettingsDates.Add(fileName, lastWrite);
						m_defaultSettingsDatesChanged = true;
						return true;
					}
				}
			}
			catch (Exception e)
			{
				ErrorLogger.Log(nameof(SettingsManager), new[] { e.ToString() });
			}
			return false;
		}

		private void LoadJson(string path, object obj, ICryptoTransform cryptoTransform = null)
		{
			using (var currentStream = CryptoFileHelper.CreateStreamReader(path, cryptoTransform))
				LoadJsonFromText(currentStream.ReadToEnd(), obj);
		}

		/// <summary>
		/// Fills the existing object instead of creating one, so references to it stay valid.
		/// </summary>
		private void LoadJsonFromText(string text, object obj, JsonConverter[] converters = null)
		{
			// empty object may result from defaultSettings not existing - this is in no way an error
			if (string.IsNullOrEmpty(text))
				return;

			var jsonSerializerSettings = new JsonSerializerSettings
			{
				TypeNameHandling = TypeNameHandling.Auto,
				TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
				SerializationBinder = JsonSuiteTypesBinder.Instance,
				ContractResolver = ChildSettingsResolver.Instance,
				Converters = new List<JsonConverter>(m_converters)
			};
			if (converters != null)
			{
				foreach (var converter in converters)
					jsonSerializerSettings.Converters.Add(converter);
			}

			JsonConvert.PopulateObject(text, obj, jsonSerializerSettings);
		}

		/// <summary>
		/// Child settings objects are read into in place, so whoever holds one (an open module) sees
		/// what is loaded, also after a switch of user; every other value (lists among them, which
		/// reading into would add to) is replaced.
		/// </summary>
		private class ChildSettingsResolver : DefaultContractResolver
		{
			public static readonly ChildSettingsResolver Instance = new ChildSettingsResolver();

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				var property = base.CreateProperty(member, memberSerialization);
				// Settings subclasses are left to the default handling and filled in place.
				if (!typeof(Settings).IsAssignableFrom(property.PropertyType))
					property.ObjectCreationHandling = ObjectCreationHandling.Replace;
				return property;
			}
		}

		/// <summary>
		/// Uses the common encryptor; the common date file is saved this way.
		/// </summary>
		private void SaveJson(string path, object obj, JsonConverter[] converters = null)
			=> SaveJson(path, obj, m_configuration.EncryptorTransform, converters);

		private void SaveJson(string path, object obj, ICryptoTransform cryptoTransform, JsonConverter[] converters = null)
		{
			var serializerSettings = new JsonSerializer { Formatting = Formatting.Indented, TypeNameHandling = TypeNameHandling.Auto, TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple };
			m_converters.ForEach(serializerSettings.Converters.Add);
			if (converters != null)
			{
				foreach (var converter in converters)
					serializerSettings.Converters.Add(converter);
			}

			JsonTools.Save(obj, path, serializerSettings, cryptoTransform);
		}

		public void SaveSetting<T>(T setting, string fileName = null) where T : class
		{
			// Export settings only exports, should not set or load...
			if (IsReadOnly)
				return;

			// The default name is always ".cjson"; Load and Save pass the cache key, which carries
			// the right extension.
			if (fileName == null)
				fileName = typeof(T).Name + ".cjson";

			var isUserSpecific = setting.GetType().IsDefined(typeof(UserSpecificAttribute));
			if (isUserSpecific)
			{
				// Without a real user there is no folder to write to, so nothing is saved.
				if (m_user == null || m_user.Guid == Guid.Empty)
					return;
			}

			var converters = (setting as Settings)?.Converters;

			string path;
			if (isUserSpecific)
				path = Path.Combine(m_configuration.UserSettingsPath, m_user.Guid.ToString().ToUpper(), fileName);
			else
				path = Path.Combine(m_configuration.CommonSettingsPath, fileName);
			// User files use the user's encryptor, shared files the configured one.
			SaveJson(path, setting, isUserSpecific ? m_user.EncryptorTransform : m_configuration.EncryptorTransform, converters);
		}

		public void Save()
		{
			if (IsReadOnly)
				return;
			// Each setting is written under its cache key, which is its file name.
			foreach (var setting in m_settings)
				SaveSetting(setting.Value, setting.Key);

			m_settingsAccessLevelManager?.Save();

			if (m_defaultSettingsDatesChanged)
			{
				SaveJson(Path.Combine(m_configuration.CommonSettingsPath, DefaultSettingsDatesFile), DefaultSettingsDates);
				m_defaultSettingsDatesChanged = false;
			}
			
			if (UseDefaultDates && m_user != null && m_userDefaultSettingsDates != null && m_userDefaultSettingsDatesChanged)
			{
				SaveJson(Path.Combine(m_configuration.UserSettingsPath, m_user.Guid.ToString().ToUpper(), DefaultSettingsDatesFile), m_userDefaultSettingsDates, m_user.EncryptorTransform);
				m_userDefaultSettingsDatesChanged = false;
			}
		}

		public bool Export(string filePath, Interfaces.Enums.ModuleId[] moduleIds = null)
		{
			try
			{
				// Saving first lets the export read current files; while read-only, Save writes
				// nothing.
				Save();
				var exportImport = new SettingsExportImport(this);
				return exportImport.Export(filePath, moduleIds);
			}
			catch (Exception e)
			{
				SuiteProps.ErrorMessageBox(e.Message);
			}

			return false;
		}

		public IEnumerable<Interfaces.Enums.ModuleId> GetExportModules()
		{
			return new SettingsExportImport(this).GetModules();
		}

		public bool Import(string filePath)
		{
			try
			{
				var exportImport = new SettingsExportImport(this);
				if (exportImport.Import(filePath))
				{
					// reload all current settings...
					foreach (var setting in m_settings.Values)
						LoadSetting(setting);

					IsReadOnly = true; // anything changed after this, should no make it to disk
					return true;
				}
			}
			catch (Exception e)
			{
				SuiteProps.ErrorMessageBox(e.Message);
			}
			return false;
		}

	}
}
