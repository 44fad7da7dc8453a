/*
 * Expands $-prefixed placeholders in a WPF FlowDocument into client, user, session, device and
 * calibration text for printing. MacroDictionary builds the set of known placeholders from a
 * resource table once and then caches it. MacroReplacement uses the dictionary's keys to find runs
 * worth rewriting. Each such run's text passes through a chain of Replace calls, grouped by prefix
 * so that only groups whose prefix appears in the run do any lookups, and the result overwrites
 * the run. Session, client and user data are read live from the PrintElementViewModel passed to
 * the constructor, while the Format* and Get* helpers build the longer calibration, serial, date
 * and age strings.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using Common.Config.Suite;
using Common.Config.TestSettings.Hit;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Data.Common;
using Common.Data.Hit.Common;
using Common.Interfaces.Access;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.Print.Resources;
using Common.SuiteTools;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Extensions;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Print.ViewModels.Standard
{
    public class TextMacroProcessor
    {
        #region Public methods

        /// <summary>
        /// Mapping of Key=>Macro to Value = Replace string
        /// </summary>
        public IDictionary<string, string> MacroDictionary
        {
            get
            {
                // The dictionary is built on first access and reused afterwards, so later resource
                // lookups are never repeated.
                if (m_macros != null)
                {
                    return m_macros;
                }

                m_macros = new Dictionary<string, string>();
                var resourceManager = new ResourceManager(typeof(MacroResources));
                // Keys come from the invariant resource set, loaded on demand with parent
                // fallback. Each displayed value is looked up again for the current UI culture and
                // falls back to the invariant text when no translation exists.
                foreach (DictionaryEntry res in resourceManager.GetResourceSet(
                             CultureInfo.InvariantCulture, true, true))
                {
                    // Keys get a leading '$' unless they already have one. Dictionary.Add throws
                    // on a duplicate, so two resource keys that differ only by that leading '$'
                    // (for example "cid" and "$cid") make this getter throw.
                    m_macros.Add(KeyToMacro(res.Key.ToString()),
                        resourceManager.GetString(res.Key.ToString(), CultureInfo.CurrentUICulture) ?? res.Value.ToString());
                }

                // Rebuilds the dictionary with its entries inserted in ascending order of their
                // localized text.
                m_macros = m_macros.OrderBy(m => m.Value).ToDictionary(m => m.Key, m => m.Value);
                return m_macros;
            }
        }

        /// <summary>
        /// Replaces macros in the rich text box with the appropriate text.
        /// </summary>
        /// <param name="document">The flow document.</param>
        public void MacroReplacement(FlowDocument document)
        {
            var macroList = MacroDictionary.Keys;
            // Both local functions below capture this variable, so they always test the run
            // currently being processed. It is declared outside the try so the catch can report
            // the run that failed.
            var textInRun = string.Empty;

            // Case-insensitive ordinal substring test against the current run.
            bool ContainsText(string key) => textInRun.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0;
            // The lambda ignores s, so the result is whether the run contains "$" + key, provided
            // the dictionary has at least one key. Because this is a substring test, a section
            // prefix matches its longer macros: a run holding "$audcalibration" makes
            // IsMacroPresent("aud") true, and "$c" matches a run with "$cid" or "$calibration".
            bool IsMacroPresent(string key) => macroList.Any(s => ContainsText(KeyToMacro(key)));

            try
            {
                var replace = PrintModuleResources.IncorrectMacro;
                var range = new TextRange(document.ContentStart, document.ContentEnd);
                // Visits every context position up to the document end. GetTextInRun returns text
                // only where the pointer sits before text, so element boundaries yield empty
                // strings and fall through the whitespace check.
                for (var textPointer = range.Start.GetInsertionPosition(LogicalDirection.Forward);
                     textPointer != null;
                     textPointer = textPointer.GetNextContextPosition(LogicalDirection.Forward))
                {
                    textInRun = textPointer.GetTextInRun(LogicalDirection.Forward);
                    var macro = new StringBuilder();
                    if (!string.IsNullOrWhiteSpace(textInRun))
                    {
                        // Runs containing none of the known macro keys are skipped, so their text
                        // and formatting stay untouched.
                        if (macroList.Any(s => textInRun.IndexOf(s, StringComparison.OrdinalIgnoreCase) >= 0))
                        {
                            // System

                            replace = Replace(textInRun, "ptime", FormatTime(DateTime.Now));
                            // Time and date are replaced without a prefix check. The first call
                            // starts from the run text, and every later call works on the previous
                            // result, so the order of the calls matters.
                            replace = Replace(replace, "pdate", FormatDate(DateTime.Now.Date));

                            // AUD
                            if (IsMacroPresent("aud"))
                            {
                                // The first AUD session supplies time, date and device name. No
                                // AUD session gives empty time and date, and the NoHardwareFound
                                // text for the device.
                                var audSessions = Sessions.Where(x => x.ModuleId == ModuleId.Aud);
                                // TimeOfDay is a TimeSpan, so the hh:mm overload of FormatTime is
                                // used. A session created exactly at midnight therefore prints an
                                // empty time.
                                replace = Replace(replace, "audSessionTime",
                                    audSessions.Select(x => FormatTime(x.CreationDate.TimeOfDay)).FirstOrDefault()
                                        ?.ToString() ?? string.Empty);
                                replace = Replace(replace, "audSessionDate",
                                    audSessions.Select(x => FormatDate(x.CreationDate.Date)).FirstOrDefault()
                                        ?.ToString() ?? string.Empty);
                                replace = Replace(replace, "auddevice",
                                    audSessions.Select(x => x.DeviceName).FirstOrDefault() ??
                                    Localization.Properties.Resources.NoHardwareFound);

                                // Aud Calib
                                if (IsMacroPresent("audcalibration"))
                                {
                                    // Calibration uses the last AUD session, while time, date and
                                    // device above use the first.
                                    macro = new StringBuilder();
                                    FormatAudCalibrationData(audSessions.LastOrDefault(), macro);
                                    replace = Replace(replace, "audcalibration",
                                        macro.ToString());
                                }

                                // Aud Serial
                                if (IsMacroPresent("audserial"))
                                {
                                    // The serial comes from the last AUD session that has a
                                    // non-empty device serial.
                                    replace = Replace(replace, "audserial",
                                        GetSessionDeviceSerial(audSessions));
                                }
                            }

                            // Rem
                            if (IsMacroPresent("rem"))
                            {
                                var remSessions = Sessions.Where(x => x.ModuleId == ModuleId.Rem);
                                replace = Replace(replace, "remSessionTime",
                                    remSessions.Select(x => FormatTime(x.CreationDate.TimeOfDay)).FirstOrDefault()
                                        ?.ToString() ?? string.Empty);
                                replace = Replace(replace, "remSessionDate",
                                    remSessions.Select(x => FormatDate(x.CreationDate.Date)).FirstOrDefault()
                                        ?.ToString() ?? string.Empty);
                                replace = Replace(replace, "remdevice",
                                    remSessions.Select(x => x.DeviceName).FirstOrDefault() ??
                                    Localization.Properties.Resources.NoHardwareFound);

                                // Rem Calib
                                if (IsMacroPresent("remcalibration"))
                                {
                                    macro = new StringBuilder();
                                    // All REM sessions are passed, and the formatter keeps only
                                    // the data set with the latest calibration date.
                                    FormatRemCalibrationData(remSessions, macro);
                                    replace = Replace(replace, "remcalibration",
                                        macro.ToString());
                                }

                                // Rem Serial
                                if (IsMacroPresent("remserial"))
                                {
                                    replace = Replace(replace, "remserial",
                                        GetSessionDeviceSerial(remSessions));
                                }
                            }

                            // Hit
                            if (IsMacroPresent("hit"))
                            {
                                var hitSessions = Sessions.Where(x => x.ModuleId == ModuleId.Hit);
                                replace = Replace(replace, "hitSessionTime",
                                    hitSessions.Select(x => FormatTime(x.CreationDate.TimeOfDay)).FirstOrDefault()
                                        ?.ToString() ?? string.Empty);
                                replace = Replace(replace, "hitSessionDate",
                                    hitSessions.Select(x => FormatDate(x.CreationDate.Date)).FirstOrDefault()
                                        ?.ToString() ?? string.Empty);
                                replace = Replace(replace, "hitdevice",
                                    hitSessions.Select(x => x.DeviceName).FirstOrDefault() ??
                                    Localization.Properties.Resources.NoHardwareFound);

                                // Hit Calib
                                if (IsMacroPresent("hitcalibration"))
                                {
                                    macro = new StringBuilder();
                                    // The calibration date is taken from the HIT data set holding
                                    // the most recently created curve across all HIT sessions.
                                    FormatHitCalibrationData(hitSessions, macro);
                                    replace = Replace(replace, "hitcalibration",
                                        macro.ToString());
                                }

                                // Hit Serial
                                if (IsMacroPresent("hitserial"))
                                {
                                    replace = Replace(replace, "hitserial",
                                        GetSessionDeviceSerial(hitSessions));
                                }

                                // The standard comes from the global HIT settings rather than from
                                // a session, and it is filled in whenever "$hit" appears in the
                                // run.
                                var standard =
                                    SuiteProps.GetSetting<HitSettings>().GeneralHitSettings.Standard
                                        .ToStandardString(false) ??
                                    string.Empty;
                                replace = Replace(replace, "hitstandard", standard);
                            }

                            // Hearing Aid
                            if (IsMacroPresent("hearingaid"))
                            {
                                // Hearing aid serials are read from HIT sessions, using the first
                                // one for each ear side. A missing side yields null, which Replace
                                // turns into empty text.
                                var aidSessions = Sessions.Where(x => x.ModuleId == ModuleId.Hit);

                                replace = Replace(replace, "hearingaidserialleft",
                                    GetHearingAidSerial(aidSessions.FirstOrDefault(x => x.Earside == Earside.Left)));
                                replace = Replace(replace, "hearingaidserialright",
                                    GetHearingAidSerial(aidSessions.FirstOrDefault(x => x.Earside == Earside.Right)));
                            }

                            // Impedance
                            if (IsMacroPresent("imp"))
                            {
                                var impedanceSessions = Sessions.Where(x => x.ModuleId == ModuleId.Impedance);
                                replace = Replace(replace, "impSessionTime",
                                    impedanceSessions.Select(x => FormatTime(x.CreationDate.TimeOfDay))
                                        .FirstOrDefault()?.ToString() ?? string.Empty);
                                replace = Replace(replace, "impSessionDate",
                                    impedanceSessions.Select(x => FormatDate(x.CreationDate.Date)).FirstOrDefault()
                                        ?.ToString() ?? string.Empty);
                            }

                            // VO
                            if (IsMacroPresent("vo"))
                            {
                                var voSessions = Sessions.Where(x => x.ModuleId == ModuleId.Vo);
                                replace = Replace(replace, "voSessionTime", voSessions.Select(x => FormatTime(x.CreationDate.TimeOfDay)).FirstOrDefault()?.ToString() ?? string.Empty);
                                replace = Replace(replace, "voSessionDate", Sessions.Where(x => x.ModuleId == ModuleId.Vo).Select(x => FormatDate(x.CreationDate.Date)).FirstOrDefault()?.ToString() ?? string.Empty);
                            }

                            // Client
                            if (IsMacroPresent("c"))
                            {
                                // Client Dominant Info
                                replace = Replace(replace, "cfull",
                                    CombineStrings("\n", Client?.GetFullName(),
                                        CombineStrings(", ", GetBirthdateString(Client?.DateOfBirth),
                                            Client != null && Client.Gender != Gender.Unknown
                                                ? EnumLocalizationConverter.Convert(Client?.Gender, null)
                                                : string.Empty)));
                                // "$cinfo" writes the Gender enum's own name, while "$cfull" above
                                // localizes it through EnumLocalizationConverter and omits
                                // Unknown. Both build the birth date with age and the gender
                                // through CombineStrings, so a missing part also drops its
                                // separator.
                                replace = Replace(replace, "cinfo",
                                    CombineStrings(", ", GetBirthdateString(Client?.DateOfBirth), Client?.Gender.ToString()));
                                // When there is no client, every field here is null, and Replace
                                // substitutes MacroNotFoundString (empty text).
                                replace = Replace(replace, "cfirstname", Client?.FirstName);
                                replace = Replace(replace, "clastname", Client?.LastName);
                                replace = Replace(replace, "cmiddlename", Client?.MiddleName);
                                replace = Replace(replace, "cname", Client?.GetFullName());
                                // FormatDate never returns null, so an unknown birth date already
                                // yields empty text here.
                                replace = Replace(replace, "cdob",
                                    FormatDate(Client?.DateOfBirth?.Date) ?? MacroNotFoundString);
                                replace = Replace(replace, "cage",
                                    GetAgeString(Client?.DateOfBirth));
                                replace = Replace(replace, "cgender",
                                    Client?.Gender.ToString() ?? MacroNotFoundString);
                                replace = Replace(replace, "ccomment", Client?.Comment);
                                replace = Replace(replace, "cphysician", Client?.Physician);
                                replace = Replace(replace, "caddress1", Client?.Address1);
                                replace = Replace(replace, "caddress2", Client?.Address2);
                                replace = Replace(replace, "caddresscity", Client?.City);
                                replace = Replace(replace, "caddresspostal", Client?.ZipCode);
                                replace = Replace(replace, "caddressstate", Client?.State);
                                replace = Replace(replace, "caddresscountry", Client?.Country);
                                // "$caddress" is a prefix of "$caddress1", "$caddresscity" and the
                                // other address keys, so it must run after them. Run earlier, it
                                // would turn "$caddresscity" into the full address followed by
                                // "city".
                                replace = Replace(replace, "caddress", Client?.GetFullAddress(false));
                                replace = Replace(replace, "chomephone", Client?.HomePhone);
                                replace = Replace(replace, "cmobilephone", Client?.MobilePhone);
                                // Mobile phone first, then home phone. Mobile "555" with no home
                                // phone gives just "555".
                                replace = Replace(replace, "cphone",
                                    CombineStrings(", ", Client?.MobilePhone, Client?.HomePhone));
                                replace = Replace(replace, "cemail", Client?.Email);
                                replace = Replace(replace, "cid", Client?.Number);
                                replace = Replace(replace, "cHealthId", Client?.SSN);
                            }

                            // User/Login
                            if (IsMacroPresent("login"))
                            {
                                replace = Replace(replace, "loginUserFullName", User?.Name?.ToString() ?? MacroNotFoundString);
                            }

                            // "$tin" is a prefix of "$tinnitus", so this block is skipped whenever
                            // the run contains a "$tinnitus" macro. In that case any
                            // "$tinSessionTime" or other $tin macro in the same run stays as
                            // typed.
                            if (IsMacroPresent("tin") && !IsMacroPresent("tinnitus"))
                            {
                                var tinSession = Sessions.Where(x => x.ModuleId == ModuleId.Tinnitus);
                                // Unlike the other sections, these macros are replaced only when a
                                // tinnitus session exists; otherwise their text stays in the
                                // document. The Where result itself is never null.
                                if (tinSession != null && tinSession.Any())
                                {
                                    replace = Replace(replace, "tinSessionTime", tinSession.Select(x => FormatTime(x.CreationDate.TimeOfDay)).FirstOrDefault()?.ToString() ?? string.Empty);
                                    replace = Replace(replace, "tinSessionDate", tinSession.Select(x => FormatDate(x.CreationDate.Date)).FirstOrDefault()?.ToString() ?? string.Empty);
                                    replace = Replace(replace, "tinDevice", tinSession.Select(x => x.DeviceName).FirstOrDefault() ?? Localization.Properties.Resources.NoHardwareFound);

                                    if (IsMacroPresent("tinCalibration"))
                                    {
                                        macro = new StringBuilder();
                                        // Calibration uses the last tinnitus session; time, date
                                        // and device use the first.
                                        FormatTinnitusCalibrationData(tinSession.LastOrDefault(), macro);
                                        replace = Replace(replace, "tinCalibration", macro.ToString());
                                    }
                                    if (IsMacroPresent("tinSerial"))
                                    {
                                        replace = Replace(replace, "tinSerial", GetSessionDeviceSerial(tinSession));
                                    }
                                }
                            }

                            if (IsMacroPresent("tinnitus"))
                            {
                                // This block reads the same tinnitus sessions as the $tin block;
                                // only the macro names differ.
                                var cold = Sessions.Where(x => x.ModuleId == ModuleId.Tinnitus);
                                replace = Replace(replace, "tinnitusSessionTime", cold.Select(x => FormatTime(x.CreationDate.TimeOfDay)).FirstOrDefault()?.ToString() ?? string.Empty);
                                replace = Replace(replace, "tinnitusSessionDate", cold.Select(x => FormatDate(x.CreationDate.Date)).FirstOrDefault()?.ToString() ?? string.Empty);
                            }

                            // Device (Hardware)
                            if (IsMacroPresent("device"))
                            {
                                macro = new StringBuilder();
                                // Produces one entry per module: the first session's device name,
                                // with empty names skipped, joined by ", ". Example: AUD named
                                // "X", REM with no name and HIT named "Y" give "X, Y". GroupBy
                                // keeps each module's first-appearance order.
                                foreach (var sessionGroup in Sessions.GroupBy(x => x.ModuleId))
                                {
                                    if (!string.IsNullOrEmpty(sessionGroup.FirstOrDefault()?.DeviceName))
                                    {
                                        if (macro.Length != 0) { macro.Append(", "); }
                                        macro.Append(sessionGroup.FirstOrDefault().DeviceName);
                                    }
                                }
                                // "$device" does not collide with "$auddevice" because the '$'
                                // sits before the module prefix.
                                replace = Replace(replace, "device", macro.ToString());
                            }

                            // Serials (Hardware)
                            if (IsMacroPresent("serial"))
                            {
                                macro = new StringBuilder();
                                FormatDeviceSerials(macro);
                                replace = Replace(replace, "serial", macro.ToString());
                            }

                            // General
                            replace = Replace(replace, "system",
                                Sessions.Select(x => x.Description).FirstOrDefault()?.ToString() ?? MacroNotFoundString);
                            // "$system" above is always replaced, using the first session's
                            // description. The builder here collects the AUD, REM and HIT
                            // calibration blocks in that order. A formatter that finds no usable
                            // data appends nothing, so only modules with calibration info appear.
                            if (IsMacroPresent("calibration"))
                            {
                                macro = new StringBuilder();
                                // Audiometry
                                FormatAudCalibrationData(Sessions.Where(x => x.ModuleId.CalibrationNeeded() == ModuleId.Aud).LastOrDefault(), macro);
                                // Rem
                                FormatRemCalibrationData(Sessions.Where(x => x.ModuleId.CalibrationNeeded() == ModuleId.Rem), macro);
                                // Hit
                                FormatHitCalibrationData(Sessions.Where(x => x.ModuleId.CalibrationNeeded() == ModuleId.Hit), macro);

                                replace = Replace(replace, "calibration", macro.ToString());
                            }

                            // Spl Meter
                            if (IsMacroPresent("splmeter"))
                            {
                                macro = new StringBuilder();
                                FormatSplMeterData(macro);
                                replace = Replace(replace, "splmeter", macro.ToString());
                            }

                            // The range covers exactly the run text read at this pointer.
                            // Assigning Text replaces the whole run, not only the macros within
                            // it, with the expanded string.
                            var contentStart = textPointer.GetPositionAtOffset(0, LogicalDirection.Forward);
                            var contentEnd = contentStart.GetPositionAtOffset(textInRun.Length, LogicalDirection.Forward);
                            var textRange = new TextRange(contentStart, contentEnd)
                            {
                                Text = replace
                            };
                            // The weight applies to the whole rewritten run, including ordinary
                            // text around the macros.
                            if (PrintSettings.BoldMacros)
                            {
                                textRange.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.SemiBold);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception ends the walk, so runs after the failing one keep their macros.
                // The user sees the run text and the message, and the exception is then logged.
                SuiteProps.WarningMessageBox($"Unexpected error during macro expansion (\'{textInRun}\')\n{e.Message}");
                ErrorLogger.Log("Printing", e);
            }
        }

        #endregion Public methods

        #region Helper methods

        private readonly PrintElementViewModel m_printElementViewModel;
        private PrintSettings m_printSettings;
        private IDictionary<string, string> m_macros;

        public TextMacroProcessor(PrintElementViewModel printElementViewModel)
        {
            m_printElementViewModel = printElementViewModel;
        }

        /// <summary>
        /// These properties read through on every access, so expansion uses the view model's
        /// current sessions, client and user.
        /// </summary>
        private IList<ISession> Sessions => m_printElementViewModel.Sessions;
        private IClient Client => m_printElementViewModel.Client;
        private IUser User => m_printElementViewModel.User;
        /// <summary>
        /// The static PrintElementViewModel.PrintSettings is read on first use and that instance is
        /// reused afterwards.
        /// </summary>
        private PrintSettings PrintSettings => m_printSettings ?? (m_printSettings = PrintElementViewModel.PrintSettings);

        private static string FormatTime(DateTime? time)
        {
            if (time != null && time != default(DateTime))
            {
                // "t" is the current culture's short time pattern.
                return time.Value.ToString("t");
            }
            return string.Empty;
        }
        private static string FormatTime(TimeSpan? time)
        {
            // The default TimeSpan is zero, so 00:00 counts as missing and returns empty.
            if (time != null && time != default(TimeSpan))
            {
                // Gives hours and minutes in 24-hour form whatever the culture, e.g. 14:05 for
                // five past two in the afternoon.
                return time.Value.ToString(@"hh\:mm");
            }
            return string.Empty;
        }
        private static string FormatDate(DateTime? date)
        {
            // The default DateTime (year 1, January 1) is treated as no date.
            if (date != null && date != default(DateTime))
            {
                // "d" is the current culture's short date pattern.
                return date.Value.ToString("d");
            }
            return string.Empty;
        }

        private string Replace(string source, string key, string replace)
        {
            if (source != null)
            {
                // Every occurrence of "$" + key is replaced, with an ordinal case-insensitive
                // match, so "$CID" and "$cid" both match. A null replacement becomes
                // MacroNotFoundString, and a null source stays null.
                return source.Replace(KeyToMacro(key), replace ?? MacroNotFoundString, StringComparison.OrdinalIgnoreCase);
            }
            return null;
        }

        private string CombineStrings(string separator, IList<string> strings)
        {
            // A null list becomes a null array, which the overload below turns into empty text.
            return CombineStrings(separator, strings?.ToArray());
        }

        /// <summary>
        /// Keeps only non-empty parts and puts the separator between kept parts only. Example: (",
        /// ", "A", null, "", "B") gives "A, B"; no parts gives empty text.
        /// </summary>
        private string CombineStrings(string separator, params string[] strings)
        {
            var concatString = string.Empty;
            if (strings == null || strings.Length == 0)
            {
                return concatString;
            }

            foreach (var substring in strings)
            {
                if (!string.IsNullOrEmpty(substring))
                {
                    if (!string.IsNullOrEmpty(concatString))
                    {
                        concatString += separator;
                    }

                    concatString += substring;
                }
            }

            return concatString;
        }

        /// <summary>
        /// Text written for macros whose value is null.
        /// </summary>
        private static readonly string MacroNotFoundString = string.Empty;

        private void FormatSplMeterData(StringBuilder sb)
        {
            // SPL meter data comes from the global calibration settings, not from sessions. Name,
            // serial and calibration date are joined, with missing parts left out.
            var genSettings = SuiteProps.GetSetting<Config.Suite.CalibrationSettings>();
            var eqpmtData = genSettings?.EquipmentSettings;
            if (eqpmtData != null)
            {
                sb.Append(CombineStrings(", ", eqpmtData.Name, eqpmtData.Serial, FormatDate(eqpmtData.CalibrationDate)));
            }
        }
        private void FormatAudCalibrationData(ISession session, StringBuilder sb)
        {
            // Only the first audiometry data set in the session is used. With no session or no
            // such data set, nothing is appended, not even the header.
            var audDataSet = session?.FirstOrDefault(n => n.TestId == TestId.Audiometry) as AudiometryDataSet;
            if (audDataSet == null)
            {
                return;
            }
            sb.Append(PrintModuleResources.AUDCalibration + " :");

            // Sorts curve data by transducer type, then groups it by transducer name. GroupBy
            // keeps first-appearance order, so names come out in transducer-type order.
            var temp = audDataSet.Data.GroupBy(x => x.TransducerData.Transducer.Type).OrderBy(x => x.Key)
                .SelectMany(g => g);
            foreach (var item in temp.GroupBy(x => x.TransducerName)
                         .Select(y => new
                         {
                             TransducerName = y.Key,
                             AudCurveDataList = y.ToList().Select(z => z).ToList()
                         }))
            {
                var transducerName = item.TransducerName;
                // Takes the earliest calibration date among the curves that share this transducer
                // name.
                var calibrationDate = FormatDate(item.AudCurveDataList
                    .Select(x => x.TransducerData.CalibrationDate).OrderBy(y => y).FirstOrDefault());
                string transducerSerial = null;
                // Joins the serials of all curves for this name with "/", repeats included: two
                // curves with serial "S1" give "S1/S1". A null or empty leading serial is replaced
                // by the next one.
                foreach (var curveData in item.AudCurveDataList)
                {
                    if (string.IsNullOrEmpty(transducerSerial))
                    {
                        transducerSerial = curveData.TransducerData?.Serial;
                    }
                    else
                    {
                        transducerSerial = transducerSerial + "/" + curveData.TransducerData?.Serial;
                    }
                }

                // Each transducer goes on its own line after the header, e.g. "Name, S1/S2,
                // <date>".
                sb.AppendLine(string.Empty);
                sb.Append(CombineStrings(", ", transducerName, transducerSerial, calibrationDate));
            }
        }
        private void FormatTransducerData(TransducerData trData, StringBuilder sb)
        {
            // Joins name, serial and calibration date, omitting empty parts.
            sb.Append(CombineStrings(", ", trData.GetName(false), trData.Serial,
                FormatDate(trData.CalibrationDate)));
        }
        private bool FormatTinnitusCalibrationData(ISession session, StringBuilder sb)
        {
            // Only the first tinnitus data set of the session is read. Returning false appends
            // nothing.
            var tinDataSet = session?.FirstOrDefault(d => d.TestId == TestId.Tinnitus) as Common.Data.Tinnitus.TinnitusDataSet;
            if (tinDataSet == null) { return false; }

            // The point with the latest calibration date is used. Points without a date are
            // ignored.
            var lastValidPoint = tinDataSet?.Where(p => p?.TransducerData?.CalibrationDate != null)
                .OrderByDescending(n => n.TransducerData?.CalibrationDate)
                .FirstOrDefault();
            // A data set whose points all lack a calibration date yields no transducer, so nothing
            // is written.
            var trData = lastValidPoint?.TransducerData;
            if (trData == null) { return false; }

            // Uses the audiometry calibration header text. MacroReplacement does not use the
            // returned value.
            sb.AppendLine(PrintModuleResources.AUDCalibration + " :");
            FormatTransducerData(trData, sb);
            return true;
        }
        private bool FormatRemCalibrationData(IEnumerable<ISession> remSessions, StringBuilder sb)
        {
            // Flattens the data sets of all given sessions and sorts them by
            // GetCalibrationDate(false), newest first. Only the top data set is checked, and it
            // must have a non-null CalibrationDate for anything to be written.
            var remDataSets = remSessions?.SelectMany(x => x).OrderByDescending(x => x.GetCalibrationDate(false));
            var remDataSet = remDataSets?.FirstOrDefault();
            if (remDataSet != null)
            {
                if (remDataSet.CalibrationDate != null)
                {
                    sb.AppendLine(PrintModuleResources.REMCalibration + " :");
                    sb.Append(FormatDate(remDataSet.CalibrationDate));
                    return true;
                }
            }
            return false;
        }
        private bool FormatHitCalibrationData(IEnumerable<ISession> hitSessions, StringBuilder sb)
        {
            // Data sets that are not HitDataSet are skipped here.
            var hitDataSets = hitSessions?.SelectMany(x => x).OfType<HitDataSet>().ToList();
            // Finds the newest curve by CreateTime across all HIT data sets; the data set
            // containing that curve supplies the date.
            var latestCurve = hitDataSets?.SelectMany(y => y).OrderByDescending(x => x.CreateTime).FirstOrDefault();
            var hitDataSet = hitDataSets?.Find(x => x.Contains(latestCurve));

            if (hitDataSet != null)
            {
                if (hitDataSet.CalibrationDate != null)
                {
                    sb.AppendLine(PrintModuleResources.HITCalibration + " :");
                    sb.Append(FormatDate(hitDataSet.CalibrationDate));
                    return true;
                }
            }
            return false;
        }
        private bool FormatDeviceSerials(StringBuilder sb)
        {
            // The list is created only when the first serial is found, so null afterwards means no
            // module had a serial, and nothing is appended.
            List<(ModuleId, string)> modSerials = null;
            foreach (var sessionGroup in Sessions.GroupBy(x => x.ModuleId))
            {
                // Uses the last session in each module group that has a non-empty serial.
                var mSer = GetSessionDeviceSerial(sessionGroup);
                if (!string.IsNullOrEmpty(mSer))
                {
                    (modSerials ?? (modSerials = new List<(ModuleId, string)>())).Add((sessionGroup.First().ModuleId, mSer));
                }
            }

            if (modSerials == null) { return false; }

            // Drops duplicate serials, keeping the module listed first. Example: AUD "123", REM
            // "123", HIT "456" reduce to AUD 123 and HIT 456.
            modSerials = modSerials.GroupBy(s=> s.Item2).Select(s => s.First()).ToList();
 
            foreach (var modSerial in modSerials)
            {
                if (sb.Length != 0) { sb.Append(", "); }
                // The module's enum name is prefixed only when more than one serial remains. The
                // example above gives "Aud: 123, Hit: 456", while a single remaining serial prints
                // bare as "123".
                if (modSerials.Count>1) { sb.Append($"{modSerial.Item1}: "); }
                sb.Append(modSerial.Item2 ?? "  ");
                
            }
            return sb.Length > 0;
        }
        private string GetSessionDeviceSerial(IEnumerable<ISession> sessions)
        {
            // Sessions are scanned in the given order, so the last one with a non-empty serial
            // wins. No match gives empty text.
            var session = sessions?.LastOrDefault(s => !string.IsNullOrEmpty(s?.DeviceSerial));
            if (session != null)
            {
                return session.DeviceSerial;
            }

            return string.Empty;
        }
        private string GetHearingAidSerial(ISession hitSession)
        {
            // Data sets that are not HitDataSet contribute no curves. The newest curve by
            // CreateTime is chosen, and a null session yields null.
            var latestCurve = hitSession?.SelectMany<IDataSet, IHitCurveData>(x => (x as HitDataSet) ?? Enumerable.Empty<IHitCurveData>()).ToList()
                .OrderByDescending(x => x.CreateTime)
                .FirstOrDefault();
            // A null at any step yields null, which Replace writes as empty text.
            return latestCurve?.Conditions?.HearingAidInfo?.Serial;
        }

        private static string GetBirthdateString(DateTime? dateOfBirth)
        {
            if (dateOfBirth == null || dateOfBirth == default(DateTime))
            {
                return string.Empty;
            }
            // Produces the short date followed by the age in brackets, e.g. "<date> (2 (+4)
            // <YearsOldShort>)".
            return FormatDate(dateOfBirth.Value.Date) + " (" + GetAgeString(dateOfBirth) + ")";
        }

        private static string GetAgeString(DateTime? dateOfBirth)
        {
            if (dateOfBirth == null)
            {
                return string.Empty;
            }

            // A null result from AgeCalculator gives empty text.
            var age = AgeCalculator.Calculate(dateOfBirth.Value);
            if (age == null)
            {
                return string.Empty;
            }

            // Under three years the months are added: 2 years 4 months gives "2 (+4)" followed by
            // the short years-old text.
            if (age.Years < 3)
            {
                return $"{age.Years} (+{age.Months}) {PrintModuleResources.YearsOldShort}";
            }

            return $"{age.Years} {PrintModuleResources.YearsOldShort}";
        }

        private static string KeyToMacro(string key)
        {
            // key[0] throws IndexOutOfRangeException for an empty key, so keys must be non-empty.
            // "cid" becomes "$cid", and "$cid" is kept as it is.
            if (key[0] != '$')
            {
                return "$" + key;
            }
            return key;
        }

        #endregion Helper methods
    }
}
