using System;
using System.Globalization;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;

namespace Common.SuiteTools
{
    /// <summary>
    /// What follows from the program's culture (<c>IConfiguration.Culture</c>, e.g. "en-US"; the UI
    /// culture when none is configured).
    /// </summary>
    public static class CultureProps
    {
        private static CultureInfo Culture
        {
            get
            {
                var name = SuiteProps.Configuration?.Culture;
                return string.IsNullOrEmpty(name) ? CultureInfo.CurrentUICulture : CultureInfo.GetCultureInfo(name);
            }
        }

        /// <summary>The culture name, e.g. "en-US"</summary>
        public static string CultureCode => Culture.Name;

        /// <summary>True when the culture's text runs from right to left (e.g. Arabic, Hebrew)</summary>
        public static bool IsRightToLeft => Culture.TextInfo.IsRightToLeft;

        /// <summary>The two-letter region, e.g. "US"; empty for a culture without a region</summary>
        public static string RegionCode => Culture.IsNeutralCulture || Culture.Name.Length == 0 ? string.Empty : new RegionInfo(Culture.Name).TwoLetterISORegionName;

        /// <summary>The audiometric standard of the region: ANSI in the US, IEC elsewhere</summary>
        public static AudStandard AudStandard => RegionCode == "US" ? AudStandard.ANSI : AudStandard.IEC;

        /// <summary>The fitting rule that a new fitting starts from</summary>
        public static FittingPrescriptionType FittingPrescriptionType => FittingPrescriptionType.NalNl2;

        /// <summary>True when <paramref name="language"/> ("de" or "de-AT") is the language of the culture</summary>
        public static bool IsLanguage(string language)
        {
            if (string.IsNullOrEmpty(language))
                return false;
            var twoLetters = language.Split('-', '_')[0];
            return string.Equals(twoLetters, Culture.TwoLetterISOLanguageName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>True when <paramref name="culture"/> is the culture itself, or just its language</summary>
        public static bool HasCulture(string culture)
        {
            if (string.IsNullOrEmpty(culture))
                return false;
            culture = culture.Replace('_', '-');
            return string.Equals(culture, CultureCode, StringComparison.OrdinalIgnoreCase)
                   || string.Equals(culture, Culture.TwoLetterISOLanguageName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
