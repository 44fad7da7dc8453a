using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Common.Config.Attributes;
using Common.Config.TestSettings.Rem.Recd;
using Common.Localization.Properties;
using Xunit;

namespace Settings.Tests
{
    public class LabelKeysTests
    {
        // The setup pages (010) look labels and groups up as keys of the shared table; a missing key
        // shows the split key name.
        [Fact]
        public void EveryLabelAndGroupKeyIsInTheSharedTable()
        {
            Type[] types;
            try { types = typeof(LabelAttribute).Assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); } // types naming WPF don't load under Mono
            var members = types
                .SelectMany(t => t.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly).Cast<MemberInfo>().Append(t));
            var keys = members.SelectMany(m => m.GetCustomAttributes<LabelAttribute>().Select(a => a.Description)
                    .Concat(m.GetCustomAttributes<GroupAttribute>().Select(a => a.Name)))
                .Where(k => k != null && Regex.IsMatch(k, "^[A-Za-z_][A-Za-z0-9_]*$")).Distinct().ToList();
            Assert.Contains("UseDualPlot_Desc", keys);
            Assert.Empty(keys.Where(k => Common.Localization.Properties.Resources.ResourceManager.GetString(k) == null));
        }

        // The RECD sound source offers every measurement type but Undefined; each choice has its text in the enum table.
        [Fact]
        public void EveryRecdSoundSourceChoiceIsInTheEnumTable()
        {
            var excluded = typeof(RecdSettings).GetProperty(nameof(RecdSettings.MeasurementType)).GetCustomAttribute<ExcludedValuesAttribute>().GetValues(null);
            var choices = Enum.GetValues(typeof(RecdMeasurementType)).Cast<object>().Except(excluded).ToList();
            Assert.Equal(2, choices.Count);
            Assert.All(choices, c => Assert.NotNull(EnumResources.ResourceManager.GetString("Common_Config_TestSettings_Rem_Recd_RecdMeasurementType_" + c)));
        }
    }
}
