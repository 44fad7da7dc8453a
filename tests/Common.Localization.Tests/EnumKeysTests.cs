/*
 * Checks that the enum resource table is complete. It reads every key of the invariant-culture
 * resource set and finds the enums of the ModuleId assembly that have at least one member key
 * there. Each member of those enums must then have its key as well. An enum with no key at all is
 * not checked, so a half-listed enum fails but an unlisted one passes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Converters;
using Xunit;

namespace Common.Localization.Tests
{
    public class EnumKeysTests
    {
        // The key EnumLocalizationConverter looks up: "<type>_<member>", the type by its EnumName or
        // its (parent enum's) full name with '_'.
        private static string Key(Type type, FieldInfo field)
        {
            // A type marked with ParentEnumAttribute is looked up under its parent's name, so its
            // members share the parent's keys.
            var keyType = type.GetCustomAttribute<ParentEnumAttribute>()?.ParentEnum ?? type;
            var typeName = keyType.GetCustomAttribute<EnumNameAttribute>()?.Name ?? keyType.FullName.Replace('.', '_').Replace('+', '_');
            return typeName + "_" + (field.GetCustomAttribute<EnumNameAttribute>()?.Name ?? field.Name);
        }

        [Fact]
        public void EveryMemberOfAnEnumInTheTableHasItsKey()
        {
            var keys = new HashSet<string>(EnumResources.ResourceManager.GetResourceSet(System.Globalization.CultureInfo.InvariantCulture, true, true)
                .Cast<DictionaryEntry>().Select(e => (string)e.Key));
            var enums = typeof(ModuleId).Assembly.GetTypes().Where(t => t.IsEnum).ToList();
            var inTable = enums.Where(t => t.GetFields(BindingFlags.Public | BindingFlags.Static).Any(f => keys.Contains(Key(t, f)))).ToList();
            Assert.Contains(typeof(ModuleId), inTable);

            // Distinct keeps the failure list short when two enums with the same parent yield the
            // same keys.
            var missing = inTable.SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static).Select(f => Key(t, f))).Where(k => !keys.Contains(k)).Distinct().ToList();
            Assert.Empty(missing);
            // Pins one key in full: the Impedance member of ModuleId under its
            // namespace-qualified, underscore-joined prefix.
            Assert.Contains("Common_Interfaces_Enums_ModuleId_Impedance", keys);
        }
    }
}
