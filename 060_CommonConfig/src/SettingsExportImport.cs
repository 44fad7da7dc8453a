/*
 * Bundles settings files from the common settings directory, plus the current user's directory
 * when there is a user, into one JSON export file, and writes such a file back into those
 * directories. Populate reads each top-level settings file as a JObject and keeps only those with
 * flags, without DoNotExport, and matching any module filter. The user directory is the user
 * settings path joined with the user's Guid in upper case. Import checks every entry name before
 * writing any file, then replaces each file through a .new file and a Backup subfolder. The export
 * file itself always uses the configuration's encryptor and decryptor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Seldavex.MvvmTools.Helpers;
using Seldavex.MvvmTools.Helpers.Implementations;
using Common.SuiteTools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Common.Config {
	/// <summary>
	/// class for exporting and importing settings to json
	/// </summary>
	public class SettingsExportImport {
		private readonly SettingsManager m_settingsManager;

		public SettingsExportImport(SettingsManager settingsManager) {
			m_settingsManager = settingsManager;
		}

		/// <summary>
		/// Shape of the export file: each dictionary maps a settings file name without extension to
		/// that file's content.
		/// </summary>
		private class SettingsExportData {
			public int Version { get; set; } = 1;
			public Dictionary<string, object> CommonSettings { get; set; } = new Dictionary<string, object>();
			public Dictionary<string, object> UserSettings { get; set; } = new Dictionary<string, object>();
		}

		private Interfaces.Configuration.IConfiguration Configuration => m_settingsManager.Configuration;

		/// <summary>
		/// Returns false without writing when no file qualifies; null moduleIds means no module
		/// filter, and user settings are added only when a user is set.
		/// </summary>
		public bool Export(string filePath, Interfaces.Enums.ModuleId[] moduleIds = null) {
			var exportData = new SettingsExportData();
			Populate(exportData.CommonSettings, Configuration.CommonSettingsPath, moduleIds);
			var u = m_settingsManager.User;
			if (u != null)
				Populate(exportData.UserSettings, Path.Combine(Configuration.UserSettingsPath, u.Guid.ToString().ToUpper()), moduleIds, u);

			if (exportData.CommonSettings.Count == 0 && exportData.UserSettings.Count == 0)
				return false;

			return JsonTools.Save(exportData, filePath, Configuration.EncryptorTransform);
		}

		/// <summary>
		/// The modules of the module settings that an export with no filter holds.
		/// </summary>
		public IEnumerable<Interfaces.Enums.ModuleId> GetModules() {
			var exportData = new SettingsExportData();
			Populate(exportData.CommonSettings, Configuration.CommonSettingsPath);
			var u = m_settingsManager.User;
			if (u != null)
				Populate(exportData.UserSettings, Path.Combine(Configuration.UserSettingsPath, u.Guid.ToString().ToUpper()), null, u);
			// Only files flagged Module count; a Module file without SettingModuleId is reported
			// as ModuleId.None, and repeats are collapsed by Distinct.
			return exportData.CommonSettings.Values.Concat(exportData.UserSettings.Values).Cast<JObject>()
				.Where(j => ((j[nameof(Interfaces.Setup.SettingFlags)]?.ToObject<Interfaces.Setup.SettingFlags>() ?? Interfaces.Setup.SettingFlags.None) & Interfaces.Setup.SettingFlags.Module) != 0)
				.Select(j => j[nameof(RootSettings.SettingModuleId)]?.ToObject<Interfaces.Enums.ModuleId>() ?? Interfaces.Enums.ModuleId.None)
				.Distinct().ToList();
		}

		/// <summary>
		/// Adds each top-level settings file under its name without extension: *.cjson, or for a
		/// user without a decryptor the plain *.json files SettingsManager keeps for that user.
		/// </summary>
		private void Populate(Dictionary<string, object>  list, string dir, Interfaces.Enums.ModuleId[] moduleIds = null, Interfaces.Access.IUser user = null) {
			var extension = SettingsManager.SettingsFileExtension(user);
			// Directory.GetFiles throws if the directory does not exist.
			var arr = Directory.GetFiles(dir, "*" + extension, SearchOption.TopDirectoryOnly);
			foreach (var file in arr) {
				// User files are read with that user's decryptor, common files with the
				// configuration's.
				using (var sr = CryptoFileHelper.CreateStreamReader(file, user != null ? user.DecryptorTransform : Configuration.DecryptorTransform))
				using (var jr = new JsonTextReader(sr)) {
					JObject jTemp = null;
					try {
						// A parse error or a root that is not an object leaves jTemp null, so the
						// file is skipped rather than failing the export.
						jTemp = (JObject) JsonTools.DefaultSerializer(JsonTools.Flags.None, m_settingsManager.Converters.ToArray()).Deserialize(jr);
					}
					catch {
					}
					if (jTemp == null)
						continue;
					var sFlags = jTemp[nameof(Interfaces.Setup.SettingFlags)]?.ToObject<Interfaces.Setup.SettingFlags>() ??
								 Interfaces.Setup.SettingFlags.None;

					// Files without flags, or marked DoNotExport, are never exported.
					if (sFlags == Interfaces.Setup.SettingFlags.None || (sFlags & Interfaces.Setup.SettingFlags.DoNotExport) != 0)
						continue;

					// For example, with moduleIds {None, X}, non-module files are kept and module
					// files only when their id is X or None; with {X} alone every non-module file
					// is dropped.
					if (moduleIds != null) {
						if ((sFlags & Interfaces.Setup.SettingFlags.Module) != 0) {
							var sModuleId = jTemp[nameof(RootSettings.SettingModuleId)]?.ToObject<Interfaces.Enums.ModuleId>() ??
										 Interfaces.Enums.ModuleId.None;
							if (!moduleIds.Contains(sModuleId))
								continue;
						}
						else if (!moduleIds.Contains(Interfaces.Enums.ModuleId.None))
							continue;
					}

					list.Add(Path.GetFileNameWithoutExtension(file), jTemp);
				}
			}
		}

		public bool Import(string filePath) {
			var exportData = new SettingsExportData();
			// Returns false when loading reports failure.
			if (!JsonTools.Load(exportData, filePath, Configuration.DecryptorTransform, JsonTools.Flags.ThrowException))
				return false;

			if (exportData.CommonSettings.Count == 0 && exportData.UserSettings.Count == 0)
				return false;

			if (exportData.CommonSettings.Count != 0)
				Save(exportData.CommonSettings, Configuration.CommonSettingsPath);

			// User settings in the file are dropped when there is no current user, yet the import
			// still returns true.
			if (exportData.UserSettings.Count != 0) {
				var u = m_settingsManager.User;
				if (u != null)
					Save(exportData.UserSettings, Path.Combine(Configuration.UserSettingsPath, u.Guid.ToString().ToUpper()), u);
			}

			return true;
		}

		private void Save(Dictionary<string, object> list, string dir, Interfaces.Access.IUser user = null) {
			var extension = SettingsManager.SettingsFileExtension(user);
			foreach (var x in list) {
				// All names are checked before anything is written, so one bad name such as an
				// empty key or one that resolves outside dir aborts the import with no files
				// changed.
				if (string.IsNullOrEmpty(x.Key) || !IsFileInDirectory(dir, Path.Combine(dir, x.Key + extension)))
					throw new Exception("Invalid setting name: " + x.Key);
			}
			var bak = Path.Combine(dir, "Backup");
			FileHelper.CreateDirectory(bak, false);
			foreach (var x in list) {
				var fileName = Path.Combine(dir, x.Key + extension);
				// Writing to a .new file first leaves the existing settings file untouched if
				// saving fails.
				if (JsonTools.Save(x.Value, fileName + ".new", user != null ? user.EncryptorTransform : Configuration.EncryptorTransform, JsonTools.Flags.ThrowException)) {
					if (File.Exists(fileName)) {
						// Errors while backing up are swallowed; if the old file is still in
						// place, the File.Move below throws because it does not overwrite.
						try {
							var tmp = Path.Combine(bak, Path.GetFileName(fileName));
							// Any earlier backup is deleted, so the Backup folder holds only the
							// most recent prior version of each file.
							if (File.Exists(tmp))
								File.Delete(tmp);

							File.Move(fileName, tmp);
						}
						catch {
						}
					}
					File.Move(fileName + ".new", fileName);
				}
				else
					throw new Exception("Cannot export settings");
			}
		}

		/// <summary>
		/// Compares the full path of dir with the full parent directory of fileName, ignoring
		/// trailing separators and case; for dir "C:\S", "C:\S\a.json" passes while
		/// "C:\S\sub\a.json" and "C:\a.json" fail.
		/// </summary>
		private static bool IsFileInDirectory(string dir, string fileName) {
			var baseDir = Path.GetFullPath(dir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			var parent = Path.GetDirectoryName(Path.GetFullPath(fileName))?.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			return string.Equals(baseDir, parent, StringComparison.OrdinalIgnoreCase);
		}
	}
}
