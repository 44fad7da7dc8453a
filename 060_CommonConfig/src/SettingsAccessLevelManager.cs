/*
 * Keeps a map from class name to property name to access level, loaded from a JSON file when
 * constructed and written back only when Save is called. Loading uses the configuration's
 * decryptor and saving uses its encryptor, with the same path for both. Lookups of unset entries
 * fall back to a caller default and then to BaseLevel, and updates build the inner map on demand.
 */
using System.Collections.Generic;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Common.Interfaces.Configuration;

namespace Common.Config {
	/// <summary>
	/// class for managing setting access levels
	/// </summary>
	internal class SettingsAccessLevelManager : ISettingsAccessLevelManager {

		private readonly string m_path;
		private readonly Dictionary<string, Dictionary<string, AccessLevel>> m_accessLevels =
			new Dictionary<string, Dictionary<string, AccessLevel>>();
		private readonly IConfiguration m_configuration;

		public SettingsAccessLevelManager(string path, IConfiguration configuration) {
			m_path = path;
			m_configuration = configuration;
			// Field initializers run before this body, so the empty outer dictionary already
			// exists when this instance is loaded.
			JsonTools.Load(this, m_path, configuration.DecryptorTransform);
		}

		public Dictionary<string, Dictionary<string, AccessLevel>> AccessLevels => m_accessLevels;
		public AccessLevel BaseLevel { get; set; }

		public AccessLevel GetAccessLevel(string className, string propName, AccessLevel? defaultAccessLevel = null) {
			if (m_accessLevels.TryGetValue(className, out var props))
				if (props.TryGetValue(propName, out var value))
					return value;
			// For example, with no entry for ("A", "B"), a call with no default returns BaseLevel,
			// while a call with an explicit default returns that default.
			return defaultAccessLevel ?? BaseLevel;
		}

		/// <summary>
		/// Overwrites an existing entry or adds a new one, creating the class's inner dictionary
		/// when it is absent; nothing is persisted until Save.
		/// </summary>
		public void SetAccessLevel(string className, string propName, AccessLevel accessLevel) {
			if (m_accessLevels.TryGetValue(className, out var props))
				if (props.TryGetValue(propName, out var value))
					props[propName] = accessLevel;
				else
					props.Add(propName, accessLevel);
			else {
				props = new Dictionary<string, AccessLevel> {
					{ propName, accessLevel }
				};
				m_accessLevels.Add(className, props);
			}
		}

		public void Save() {
			JsonTools.Save(this, m_path, m_configuration.EncryptorTransform);
		}
	}
}
