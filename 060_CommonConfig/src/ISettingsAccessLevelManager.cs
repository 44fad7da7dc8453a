/*
 * Declares a store of access levels keyed by class name and then property name, with a base level,
 * lookup, update and a save step.
 */
using System.Collections.Generic;
using Common.Interfaces.Enums;

namespace Common.Config {
	public interface ISettingsAccessLevelManager {
		Dictionary<string, Dictionary<string, AccessLevel>> AccessLevels { get; }
		AccessLevel BaseLevel { get; set; }

		AccessLevel GetAccessLevel(string className, string propName, AccessLevel? defaultAccessLevel = default);
		void SetAccessLevel(string className, string propName, AccessLevel accessLevel);
		void Save();
	}
}
