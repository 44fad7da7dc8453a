using System;
using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Config
{
	/// <summary>
	/// Base of every settings object: change notification, the access level kept per property by the
	/// registered <see cref="ISettingsAccessLevelManager"/> (under the class name), the converters its
	/// JSON needs and a copy made by a JSON round trip.
	/// </summary>
	public class Settings : PropertyChangeHelper, ISettings, ICloneable
	{
		[DoNotShow]
		[JsonIgnore]
		public virtual JsonConverter[] Converters => null;

		public AccessLevel GetAccessLevel(string propertyName, AccessLevel? defaultAccessLevel = null)
		{
			var manager = SuiteProps.Resolve<ISettingsAccessLevelManager>();
			return manager?.GetAccessLevel(GetType().Name, propertyName, defaultAccessLevel) ?? defaultAccessLevel ?? AccessLevel.Lowest;
		}

		public void SetAccessLevel(string propertyName, AccessLevel accessLevel)
		{
			SuiteProps.Resolve<ISettingsAccessLevelManager>()?.SetAccessLevel(GetType().Name, propertyName, accessLevel);
		}

		public virtual object Clone()
		{
			return JsonTools.Clone(this, Converters);
		}
	}
}
