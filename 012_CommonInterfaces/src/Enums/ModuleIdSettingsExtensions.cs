using System;
using System.Collections.Generic;
using System.Linq;
using Common.Localization.Properties;

namespace Common.Interfaces.Enums
{
    public static class ModuleIdSettingsExtensions
    {
        /// <summary>
        /// The module whose settings hold this module's: the live speech map keeps its settings
        /// with REM, as it keeps its data.
        /// </summary>
        public static ModuleId StoreSettingsIn(this ModuleId moduleId) => moduleId.DataSaveIn();

        /// <summary>
        /// The modules named in <paramref name="text"/> (e.g. "Aud,Rem;Hit"), separated by
        /// commas, semicolons or blanks, in any case. An unknown name throws a FormatException
        /// when <paramref name="throwOnError"/> is set and is skipped otherwise.
        /// </summary>
        public static IList<ModuleId> ParseModules(this string text, bool throwOnError)
        {
            var modules = new List<ModuleId>();
            foreach (var name in (text ?? string.Empty).Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (Enum.TryParse(name.Trim(), true, out ModuleId moduleId) && Enum.IsDefined(typeof(ModuleId), moduleId))
                {
                    if (!modules.Contains(moduleId))
                        modules.Add(moduleId);
                }
                else if (throwOnError)
                    throw new FormatException(string.Format(Resources.Module_Unknown, name));
            }
            return modules;
        }
    }
}
