/*
 * Base for top-level settings classes. The constructor reads the SettingFlagsAttribute on the
 * concrete type, or on an ancestor since inherit is true, and copies its flags and module id.
 * Json.NET calls ShouldSerializeSettingModuleId to decide whether the module id is written.
 */
using System.Reflection;
using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Newtonsoft.Json;

namespace Common.Config
{
	[JsonObject]
	public class RootSettings : Settings, IRootSettings
	{
		public RootSettings()
		{
			var settingFlagsAttribute = GetType().GetCustomAttribute<SettingFlagsAttribute>(true);
			if (settingFlagsAttribute != null)
			{
				SettingFlags = settingFlagsAttribute.Flags;
				SettingModuleId = settingFlagsAttribute.ModuleId;
			}
		}

		[DoNotShow]
		[JsonProperty]
		public virtual SettingFlags SettingFlags { get; }

		[DoNotShow]
		[JsonProperty]
		public virtual ModuleId SettingModuleId { get; }

		public bool ShouldSerializeSettingModuleId()
		{
			// With no attribute, SettingFlags keeps its zero default, so this returns false and
			// the module id is not written.
			return (SettingFlags & SettingFlags.Module) != 0;
		}
	}
}
