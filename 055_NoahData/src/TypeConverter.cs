/*
 * Translates between the program's domain values (signal, status, output, transducer, test and
 * prescription enums, plus transducer objects) and the text codes of Noah XML, in both directions.
 * The write side returns strings. The read side takes an XElement and switches on its exact,
 * case-sensitive Value, or on its local name for threshold types. A null element or unlisted text
 * falls back to an Undefined, None or Unknown value. Several mappings merge members, so writing
 * and then reading does not always give back the original value. Number helpers map the -32767
 * sentinel to null, parse numbers with XmlConvert, and format numbers in the invariant culture.
 * Reading a transducer asks the IAudCore service for its transducer manager and may create a new
 * transducer there.
 */
using Common.Data.Tinnitus;
using Common.Interfaces.Core;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Core.Rem;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;
using Common.SuiteTools;
using Seldavex.MvvmTools.Services;
using NoahData.XSD.Tinnitus;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
namespace NoahData
{
    public static class TypeConverter
    {
        #region Tinnitus extensions
        /// <summary>
        /// Only the three listed members have an XSD counterpart. Any other value, including one
        /// added to the enum later, yields null rather than a default code.
        /// </summary>
        public static TinnitusMatchSucess_Type? ToTinnitusMatchSuccess(this TinnitusMatchingSuccess value)
        {
            switch (value)
            {
                case TinnitusMatchingSuccess.Complete:
                    return TinnitusMatchSucess_Type.Complete;
                case TinnitusMatchingSuccess.Partial:
                    return TinnitusMatchSucess_Type.Partial;
                case TinnitusMatchingSuccess.NoResponse:
                    return TinnitusMatchSucess_Type.NoResponse;
            }
            return null;
        }

        #endregion
        #region To Xml
        /// <summary>
        /// These are two different fallback texts. Which one a mapping uses depends on the method:
        /// for example, ToXmlRem gives "Undefined" for None but "Unknown" for signals it does not
        /// list, and readers check for one specific spelling.
        /// </summary>
        internal const string s_Undefined = "Undefined";
        internal const string s_Unknown = "Unknown";
        /// <summary>
        /// The numeric sentinel that the CheckDefault overloads turn into null on read. A real
        /// value equal to it cannot be told apart from "no value".
        /// </summary>
        internal const int i_Undefined = -32767;

        /// <summary>
        /// Transducer ids that are written as they stand in every format. The lookup ignores case,
        /// and the spelling stored here is what gets written, so an id of "tdh39" is exported as
        /// "TDH39".
        /// </summary>
        private static readonly string[] NoahTransducers500 = {"TDH39", "HDA200", "EARTONE3A", "DT48", "TDH49",
                                                "B71", "B72", "Beoton", "Holmberg" };


        /// <summary>
        /// Consulted only when the format is 502. For other formats these ids fall through to the
        /// name switch in ToXml(ITransducer, int?), so "HDA280" is written as "HDA280" in format
        /// 502 and as "User2" otherwise.
        /// </summary>
        private static readonly string[] NoahTransducers502 = {"EARTONE5A", "Eartone3A-ABR", "TDH50", "IP30", "DD45",
                                                "B81", "DD65", "HDA280", "Holmco_PD81", "Holmco_PD95"};


        /// <summary>
        /// NotHeard is exported as "NoResponse". On read, "NoResponse" becomes NoResponse, so
        /// this status does not survive a round trip.
        /// </summary>
        public static string ToXml(this AudStatus status)
        {
            // BetterThan is written as "AlwaysResponse" and read back as BetterThan by
            // ToStatusAud. Unlisted statuses are written as "Unknown", which ToStatusAud reads as
            // Undefined.
            switch (status)
            {
                case AudStatus.Heard:
                    return "Normal";
                case AudStatus.NoResponse:
                    return "NoResponse";
                case AudStatus.NotHeard:
                    return "NoResponse";
                case AudStatus.DidNotTest:
                    return "DidNotTest";
                case AudStatus.CouldNotTest:
                    return "CouldNotTest";
                case AudStatus.BetterThan:
                    return "AlwaysResponse";
                default:
                    return s_Unknown;
            }
        }

        /// <summary>
        /// Builds one code from the transducer type and the ear side. For example, an AC transducer
        /// with subtype Inserts on Earside.Left gives "InsertPhoneLeft". On read, ToTransducerType
        /// gives AC, ToTransducerSubType gives Inserts and ToEarside gives Left. With ignoreSubType
        /// set, or with any subtype other than Inserts, AC is written as "AirConductor…", which
        /// reads back as SupraAural.
        /// </summary>
        public static string ToXml(this ITransducer transducer, Earside earside, bool ignoreSubType = false)
        {
            if (transducer == null)
                return s_Unknown;

            switch (transducer.Type)
            {
                case TransducerType.AC:
                    if (!ignoreSubType && transducer.SubType == TransducerSubType.Inserts)
                    {
                        switch (earside)
                        {
                            case Earside.Left:
                                return "InsertPhoneLeft";
                            case Earside.Right:
                                return "InsertPhoneRight";
                            case Earside.Both:
                                return "InsertPhoneBinaural";
                        }

                    }
                    else
                    {
                        switch (earside)
                        {
                            case Earside.Left:
                                return "AirConductorLeft";
                            case Earside.Right:
                                return "AirConductorRight";
                            case Earside.Both:
                                return "AirConductorBinaural";
                        }
                    }
                    // An ear side other than Left, Right or Both leaves every inner switch
                    // unmatched. The outer switch then breaks out and the result is "Unknown", the
                    // same as for an unlisted transducer type.
                    break;
                case TransducerType.Bone:
                    switch (earside)
                    {
                        case Earside.Left:
                            return "BoneConductorLeft";
                        case Earside.Right:
                            return "BoneConductorRight";
                        case Earside.Both:
                            return "BoneConductorBinaural";
                    }
                    break;
                case TransducerType.FF:
                    switch (earside)
                    {
                        case Earside.Left:
                            return "FreeFieldLeft";
                        case Earside.Right:
                            return "FreeFieldRight";
                        case Earside.Both:
                            return "FreeFieldBinaural";
                    }
                    break;
            }

            return s_Unknown;
        }

        public static string ToXmlHit(this HitSignalType signal)
        {
            // Broadband and pseudo-random variants of the same noise share one code. Ists and Icra
            // both become "User2", which ToSignalHit reads back only as Ists.
            switch (signal)
            {
                case HitSignalType.Undefined:
                    return s_Undefined;

                case HitSignalType.Tone:
                    return "Tone";

                case HitSignalType.BbnWhite:
                case HitSignalType.PrnWhite:
                    return "WhiteNoise";

                case HitSignalType.BbnPink:
                case HitSignalType.PrnPink:
                    return "PinkNoise";

                case HitSignalType.BbnAnsi:
                case HitSignalType.BbnByrne:
                case HitSignalType.PrnAnsi:
                case HitSignalType.PrnByrne:
                    return "SpeechNoise";

                case HitSignalType.Ists:
                case HitSignalType.Icra:
                    return "User2";

                // Values not listed above are reinterpreted as a SignalType, so the two enums must
                // share numeric values for these cases. Anything unmatched falls to "Undefined".
                default:
                    switch ((SignalType)signal)
                    {
                        case SignalType.Warble:
                            return "Warble";
                        case SignalType.SpeechNoise:
                            return "SpeechNoise";
                        case SignalType.Aux:
                        case SignalType.External:
                            return "SpeechNoise";
                    }

                    break;
            }

            return s_Undefined;
        }

        public static string ToXml(this SignalType signal)
        {
            // Merges several members: ToneGenerator1 and 2 become "PureTone" (read back as Tone),
            // the pink noise variants become "PinkNoise" (read back as BbnPink), and Silent
            // becomes "NoSignalApplied" (read back as None). Ists is written as "User1" and Icra
            // as "User2".
            switch (signal)
            {
                case SignalType.None:
                    return s_Unknown;

                case SignalType.Silent:
                    return "NoSignalApplied";

                case SignalType.Tone:
                    return "PureTone";

                case SignalType.Warble:
                    return "Warble";

                case SignalType.ToneGenerator1:
                case SignalType.ToneGenerator2:
                    return "PureTone";

                case SignalType.NarrowBand:
                case SignalType.NarrowbandMasking:
                    return "NarrowBandNoise";

                case SignalType.WhiteNoise:
                    return "WhiteNoise";

                case SignalType.SpeechNoise:
                    return "SpeechNoise";

                case SignalType.Microphone:
                    return "Microphone";

                case SignalType.Aux:
                case SignalType.External:
                    return "AuxiliarySignal";

                case SignalType.BbnWhite:
                case SignalType.PrnWhite:
                    return "WhiteNoise";

                case SignalType.PinkNoise:
                case SignalType.BbnPink:
                case SignalType.PrnPink:
                    return "PinkNoise";

                case SignalType.BbnAnsi:
                case SignalType.BbnByrne:
                case SignalType.PrnAnsi:
                case SignalType.PrnByrne:
                    return "SpeechNoise";

                case SignalType.Ists:
                    return "User1";

                case SignalType.Icra:
                    return "User2";

                default:
                    // Only the custom signals CustomNoise1..CustomSpeechLast are written as
                    // "User3". Values outside them are written as "Unknown".
                    if (signal >= SignalType.CustomNoise1 && signal <= SignalType.CustomSpeechLast)
                        return "User3";
                    break;
            }

            return s_Unknown;
        }

        /// <summary>
        /// Apart from Undefined, the enum member name is written verbatim. ToWordListType can then
        /// parse it back by name.
        /// </summary>
        public static string ToXml(this WordListType value)
        {
            if (value == WordListType.Undefined)
                return s_Unknown;
            return value.ToString();
        }

        public static WordListType ToWordListType(this XElement element)
        {
            if (element == null)
                return WordListType.Undefined;

            // "NoAuxiliaryParameter" is accepted as a second spelling of "no word list", alongside
            // the "Unknown" that ToXml writes.
            if (element.Value == s_Unknown || element.Value == "NoAuxiliaryParameter")
                return WordListType.Undefined;

            WordListType type;
            // This TryParse overload is case-sensitive, so the text must match a member name
            // exactly. A numeric string also parses and becomes that number cast to the enum.
            if (Enum.TryParse(element.Value, out type))
                return type;
            return WordListType.Undefined;
        }

        /// <summary>
        /// Picks the written id in a fixed order: the format-500 table, then the 502 table if the
        /// format is 502, then an exact, case-sensitive switch on the id. For example, "BC81" gives
        /// "B71" for format 500 and "B81" for 502, and "DD65v2A" gives "User1" or "DD65". Any other
        /// id gives "User1".
        /// </summary>
        public static string ToXml(this ITransducer transducer, int? format)
        {
            var id = NoahTransducers500.FirstOrDefault(s => s.Equals(transducer.Id, StringComparison.InvariantCultureIgnoreCase));

            if (!string.IsNullOrEmpty(id))
                return id;

            if (format == 502)
            {
                id = NoahTransducers502.FirstOrDefault(s => s.Equals(transducer.Id, StringComparison.InvariantCultureIgnoreCase));
                if (!string.IsNullOrEmpty(id))
                    return id;
            }


            // An empty id and the literal "Unknown" both give "Unknown". A null id matches none of
            // the string cases and reaches the default, "User1".
            switch (transducer.Id)
            {
                case s_Unknown:
                case "":
                    return s_Unknown;

                case "BC71":
                    return "B71";

                case "BC81":
                    return format != 502 ? "B71" : "B81";

                case "DD65v2A":
                    return format != 502 ? "User1" : "DD65";

                case "HDA280":
                case "HDA300":
                    return "User2";

                default:
                    return "User1";
            }


        }

        /// <summary>
        /// Unlisted tests give "Undefined".
        /// </summary>
        public static string ToMeasurementId(this TestId testId)
        {
            // The names differ from the enum in places. HarmonicDistortion is written as
            // "IntermodulationDistortion" and AttackRelease as "AttackRecovery". InputOutput has
            // no case here and gives "Undefined", although ToElementName does list it.
            switch (testId)
            {
                case TestId.None:
                    return s_Undefined;
                case TestId.Audiometry:
                    return "Audiometry";
                case TestId.REUR:
                    return "UnaidedResponse";
                case TestId.REOR:
                    return "OccludedResponse";
                case TestId.REIG:
                    return "InsertionResponseCompensated";
                case TestId.REAR:
                    return "AidedResponse";
                case TestId.REOE:
                    return "OcclusionEffect";
                case TestId.RECD:
                    return "RealEarToCouplerDifference";
                case TestId.Ospl90:
                    return "XSPL90";
                case TestId.FullOnGain:
                    return "FullOnGain";
                case TestId.FrequencyResponse:
                    return "FrequencyResponse";
                case TestId.BatteryCurrent:
                    return "BatteryCurrent";
                case TestId.HarmonicDistortion:
                    return "IntermodulationDistortion";
                case TestId.EquivalentInputNoise:
                    return "EquivalentInputNoise";
                case TestId.AttackRelease:
                    return "AttackRecovery";
                case TestId.InductionCoil:
                    return "InductionCoil";
                default:
                    return s_Undefined;
            }
        }

        /// <summary>
        /// Gives the element name for each test. Unlike ToMeasurementId, an unlisted test,
        /// including None and Audiometry, gives null, so the caller receives no name rather than a
        /// fallback string.
        /// </summary>
        public static string ToElementName(this TestId testId)
        {
            switch (testId)
            {
                case TestId.REUR:
                    return "RealEarUnaidedResponse";
                case TestId.REOR:
                    return "RealEarOccludedResponse";
                case TestId.REAR:
                    return "RealEarAidedResponse";
                case TestId.REIG:
                    return "RealEarInsertionResponse";
                case TestId.REOE:
                    return "OcclusionMeasurement";
                case TestId.RECD:
                    return "RealEarCoupler";
                case TestId.Ospl90:
                    return "SaturationResponse";
                case TestId.FullOnGain:
                    return "FullOnGain";
                case TestId.FrequencyResponse:
                    return "FrequencyResponse";
                case TestId.BatteryCurrent:
                    return "BatteryMeasurement";
                case TestId.HarmonicDistortion:
                    return "SecondThirdHarmonicDistortion";
                case TestId.EquivalentInputNoise:
                    return "EquivalentInputNoiseMeasurement";
                case TestId.AttackRelease:
                    return "AttackRecoverCurve";
                case TestId.InputOutput:
                    return "InputOutput";
                case TestId.InductionCoil:
                    return "InductionCoil";
                default:
                    return null;
            }
        }

        public static string ToXmlRem(this SignalType signal)
        {
            // Merges several members for the real-ear signal field. Tone and Warble both become
            // "Tone", the three speech-shaped REM levels become "SpeechNoise" (read back as
            // BbnAnsi), and Ists and IstsMpo both become "User1". ToSignalRem has no case for
            // "User1", so those two read back as None.
            switch (signal)
            {
                case SignalType.None:
                    return s_Undefined;
                case SignalType.Tone:
                case SignalType.Warble:
                    return "Tone";

                case SignalType.PrnWhite:
                case SignalType.BbnWhite:
                    return "WhiteNoise";

                case SignalType.PrnPink:
                case SignalType.PinkNoise:
                    return "PinkNoise";

                case SignalType.PrnAnsi:
                case SignalType.PrnByrne:
                case SignalType.BbnAnsi:
                case SignalType.BbnByrne:
                    return "SpeechNoise";
                case SignalType.REM_Speech_Shaped_Noise_55:
                case SignalType.REM_Speech_Shaped_Noise_65:
                case SignalType.REM_Speech_Shaped_Noise_75:
                    return "SpeechNoise";
                case SignalType.Ists:
                    return "User1";
                case SignalType.IstsMpo:
                    return "User1";
                case SignalType.Icra:
                    return "User2";
                // Silent and Microphone are written as "Undefined", which ToSignalRem reads as
                // Microphone.
                case SignalType.Silent:
                case SignalType.Microphone:
                    return s_Undefined;
                default:
                    // Custom signals are exported as "User3". Anything else that is unlisted
                    // becomes "Unknown", not "Undefined".
                    if (signal >= SignalType.CustomNoise1 && signal <= SignalType.CustomSpeechLast)
                    {
                        return "User3";
                    }
                    break;
            }
            return s_Unknown;
        }

        public static string ToXml(this RemOutputType output)
        {
            // The default label placed first does not change matching: C# tries the labelled cases
            // first. Box is written as "InternalBox", and ToOutputRem also accepts external and
            // short spellings on read.
            switch (output)
            {
                default:
                    return s_Undefined;
                case RemOutputType.Speakers:
                    return "FreeField";
                case RemOutputType.Box:
                    return "InternalBox";
                case RemOutputType.InductionCoil:
                    return "InternalBoxCoil";
                case RemOutputType.AirConduction:
                    return "AirConduction";
            }
        }

        public static string ToXml(this HitOutputType output)
        {
            // FF is written as "InternalBox" and TeleLoop as "InternalBoxCoil". ToOutputHit reads
            // these two codes back to the same members.
            switch (output)
            {
                case HitOutputType.FF:
                    return "InternalBox";
                case HitOutputType.TeleLoop:
                    return "InternalBoxCoil";
                default:
                    return s_Undefined;
            }
        }

        #endregion To Xml

        #region Noah 5.1 Read

        /// <summary>
        /// The sentinel check is an exact equality on each numeric type. For example, -32767 and
        /// -32767.0 become null, while -32767.5 is kept.
        /// </summary>
        public static int? CheckDefault(this int value)
        {
            return value == i_Undefined ? (int?)null : value;
        }
        public static int? CheckDefault(this int? value)
        {
            return !value.HasValue || value.Value == i_Undefined ? (int?)null : value;
        }
        public static double? CheckDefault(this double value)
        {
            return value == i_Undefined ? (double?)null : value;
        }
        public static double? CheckDefault(this double? value)
        {
            return !value.HasValue || value.Value == i_Undefined ? (double?)null : value;
        }
        public static decimal? CheckDefault(this decimal value)
        {
            return value == i_Undefined ? (decimal?)null : value;
        }
        public static decimal? CheckDefault(this decimal? value)
        {
            return !value.HasValue || value.Value == i_Undefined ? (decimal?)null : value;
        }
        /// <summary>
        /// Empty text gives defaultValue without any log entry. Only int, double and decimal (and
        /// their nullable forms) are parsed; any other T falls through and also returns
        /// defaultValue. XmlConvert uses invariant XML number syntax, so "1,5" fails where "1.5"
        /// parses.
        /// </summary>
        public static T Convert<T>(this XElement element, T defaultValue = default(T))
        {
            try
            {
                if (string.IsNullOrEmpty(element?.Value))
                {
                    return defaultValue;
                }

                if (typeof(T) == typeof(int) || typeof(T) == typeof(int?))
                {
                    try
                    {
                        // Integer text that XmlConvert.ToInt32 rejects is parsed again as a double
                        // and cast. The cast cuts off the fraction toward zero, so "12.7" gives 12
                        // and "-3.9" gives -3. An OverflowException is not caught here and goes to
                        // the outer handler.
                        return (T)(object)XmlConvert.ToInt32(element.Value);
                    }
                    catch (FormatException)
                    {
                        return (T)(object)((int)(XmlConvert.ToDouble(element.Value)));
                    }
                }
                if (typeof(T) == typeof(double) || typeof(T) == typeof(double?))
                {
                    return (T)(object)XmlConvert.ToDouble(element.Value);
                }
                if (typeof(T) == typeof(decimal) || typeof(T) == typeof(decimal?))
                {
                    return (T)(object)XmlConvert.ToDecimal(element.Value);
                }
            }
            catch (Exception ex)
            {
                // Any parse failure is logged and shown to the user in a message box that includes
                // the offending text. The method then returns defaultValue instead of throwing, so
                // one bad value does not stop the rest of the read.
                ErrorLogger.LogWithTime("Error", ex.ToString());
                SuiteProps.ErrorMessageBox(ex.Message + "\n" + element.Value);
            }

            return defaultValue;
        }


        /// <summary>
        /// This does not invert ToXml(SignalType) exactly. "NarrowBandNoise" needs isMasking to
        /// choose between the masking band and the transmit band. The three user codes collapse to
        /// CustomNoise1, which ToXml writes back as "User3". Unknown or unlisted text gives
        /// None.
        /// </summary>
        public static SignalType ToSignalAud(this XElement element, bool isMasking = false)
        {
            if (element == null)
                return SignalType.None;

            // "PinkNoise" becomes BbnPink, while "WhiteNoise" and "SpeechNoise" become the plain
            // members. The text must match exactly, including case.
            switch (element.Value)
            {
                case "PureTone":
                    return SignalType.Tone;
                case "Warble":
                    return SignalType.Warble;
                case "NarrowBandNoise":
                    return isMasking ? SignalType.NarrowbandMasking : SignalType.NarrowBand;
                case "SpeechNoise":
                    return SignalType.SpeechNoise;
                case "WhiteNoise":
                    return SignalType.WhiteNoise;
                case "Microphone":
                    return SignalType.Microphone;
                case "AuxiliarySignal":
                    return SignalType.Aux;
                case "PinkNoise":
                    return SignalType.BbnPink;
                case "User1":
                case "User2":
                case "User3":
                    return SignalType.CustomNoise1;

                case s_Unknown:
                case "NoSignalApplied":
                default:
                    return SignalType.None;
            }
        }

        /// <summary>
        /// Only the exact text "PulsedPresentation" counts as pulsed. A null element or any other
        /// text gives false.
        /// </summary>
        public static bool ToIsPulsed(this XElement element)
        {
            return element != null && element.Value == "PulsedPresentation";
        }

        public static AudioMode ToAudioMode(this XElement element)
        {
            if (element == null)
                return AudioMode.None;

            // Only the exact texts "HL" and "SPL" are recognised. Anything else, including other
            // casings, gives None.
            switch (element.Value)
            {
                case "HL":
                    return AudioMode.HL;
                case "SPL":
                    return AudioMode.SPL;
                default:
                    return AudioMode.None;
            }
        }

        public static SignalType ToSignalRem(this XElement element)
        {
            if (element == null)
                return SignalType.None;

            // "Undefined" becomes Microphone, matching how ToXmlRem writes Microphone and Silent.
            // Every listed Icra variant name becomes the single Icra member, and the user codes
            // have no case, so they give None.
            switch (element.Value)
            {
                case s_Undefined: return SignalType.Microphone;
                case "Tone": return SignalType.Tone;
                case "Warble": return SignalType.Warble;
                case "NarrNoise": return SignalType.NarrowBand;
                case "WhiteNoise": return SignalType.BbnWhite;
                case "PinkNoise": return SignalType.PinkNoise;
                case "SpeechNoise": return SignalType.BbnAnsi;
                case "SpeechNoiseILTASS": return SignalType.BbnByrne;
                case "ISTS": return SignalType.Ists;
                case "ISTS-MPO": return SignalType.IstsMpo;
                case "OwnVoice":
                case "Patient":
                    return SignalType.Microphone;
                case "IcraUrgnmn":
                case "IcraUrgnml":
                case "IcraUrgnmr":
                case "Icra3bsmnfn":
                case "Icra3bsmnmn":
                case "Icra6pbl":
                case "Icra6pbn":
                case "Icra6pbr":
                case "Icra2pb1f1mn":
                    return SignalType.Icra;
                default: return SignalType.None;
            }
        }

        public static HitSignalType ToSignalHit(this XElement element)
        {
            if (element == null)
                return HitSignalType.Undefined;

            // Warble, narrow-band noise and two-tone text all become Tone, so only Tone survives
            // for them. "User2" becomes Ists, even when it was written for Icra.
            switch (element.Value)
            {
                case s_Undefined: return HitSignalType.Undefined;
                case "Tone":
                case "Warble":
                    return HitSignalType.Tone;
                case "WhiteNoise": return HitSignalType.BbnWhite;
                case "PinkNoise": return HitSignalType.BbnPink;
                case "SpeechNoise": return HitSignalType.BbnAnsi;
                case "User2": return HitSignalType.Ists;
                case "NarrNoise":
                case "TwoTone":
                    return HitSignalType.Tone;
                default: return HitSignalType.Undefined;
            }
        }


        public static RemOutputType ToOutputRem(this XElement element)
        {
            if (element == null)
                return RemOutputType.Undefined;

            // Internal and external boxes both become Box, and several spellings map to each
            // member. Writing Box back produces "InternalBox", so the external spelling is not
            // kept.
            switch (element.Value)
            {
                case "InternalBox":
                case "ExternalBox":
                    return RemOutputType.Box;
                case "FreeField":
                case "FF":
                case "Speaker":
                    return RemOutputType.Speakers;
                case "InternalBoxCoil":
                case "ExternalBoxCoil":
                case "InductionCoil":
                case "FreeFieldInductionCoil":
                    return RemOutputType.InductionCoil;
                case "AC":
                case "AirConduction":
                    return RemOutputType.AirConduction;
                default:
                    return RemOutputType.Undefined;
            }
        }

        public static HitOutputType ToOutputHit(this XElement element)
        {
            if (element == null)
                return HitOutputType.Undefined;

            // Only "InternalBox" becomes FF. "FreeField" or "FF" text gives Undefined here, unlike
            // in ToOutputRem.
            switch (element.Value)
            {
                case "InternalBox":
                    return HitOutputType.FF;
                case "InternalBoxCoil":
                case "ExternalBoxCoil":
                case "InductionCoil":
                case "FreeFieldInductionCoil":
                    return HitOutputType.TeleLoop;
                default:
                    return HitOutputType.Undefined;
            }
        }

        public static OutputType ToOutputAud(this XElement element)
        {
            if (element == null)
                return OutputType.None;

            // The ear side is dropped, and supra-aural and insert codes both give AC1. Short forms
            // such as "ACLeft" are accepted here, even though ToEarside and ToTransducerType do
            // not accept them.
            switch (element.Value)
            {
                case "AirConductorLeft":
                case "AirConductorRight":
                case "AirConductorBinaural":
                case "ACLeft":
                case "ACRight":
                case "ACBinaural":
                    return OutputType.AC1;

                case "BoneConductorLeft":
                case "BCLeft":
                case "BCRight":
                case "BCBinaural":
                case "BoneConductorRight":
                case "BoneConductorBinaural":
                    return OutputType.BC;

                case "FreeFieldBinaural":
                case "FFLeft":
                case "FFRight":
                case "FFBinaural":
                case "FreeFieldLeft":
                case "FreeFieldRight":
                    return OutputType.FF;

                case "InsertPhoneRight":
                case "InsertPhoneLeft":
                case "InsertPhoneBinaural":
                    return OutputType.AC1;

                case "User1":
                case "User2":
                case "User3":
                default:
                    return OutputType.None;
            }
        }

        public static Earside ToEarside(this XElement element)
        {
            if (element == null)
                return Earside.None;

            // Only the long codes carry a side. Short forms such as "ACLeft" or "BCRight" give
            // None, even though ToOutputAud accepts them.
            switch (element.Value)
            {
                case "AirConductorLeft":
                case "BoneConductorLeft":
                case "FreeFieldLeft":
                case "InsertPhoneLeft":
                    return Earside.Left;
                case "InsertPhoneRight":
                case "AirConductorRight":
                case "BoneConductorRight":
                case "FreeFieldRight":
                    return Earside.Right;

                case "FreeFieldBinaural":
                case "AirConductorBinaural":
                case "BoneConductorBinaural":
                case "InsertPhoneBinaural":
                    return Earside.Both;

                case s_Unknown:
                case "User1":
                case "User2":
                case "User3":
                default:
                    return Earside.None;
            }
        }

        public static ThresholdType ToThresholdType(this XElement element)
        {
            if (element == null)
                return ThresholdType.Undefined;

            // Switches on the element's local name, not its text, so the namespace prefix makes no
            // difference. Both speech and tone threshold audiograms count as Threshold.
            switch (element.Name.LocalName)
            {
                case "ToneThresholdAudiogram":
                case "SpeechDiscriminationAudiogram":
                    return ThresholdType.Threshold;
                case "SpeechUncomfortableLevel":
                case "UncomfortableLevel":
                    return ThresholdType.UCL;
                case "SpeechMostComfortableLevel":
                case "MostComfortableLevel":
                    return ThresholdType.MCL;
                default:
                    return ThresholdType.Undefined;
            }
        }

        public static AudStatus ToStatusAud(this XElement element)
        {
            if (element == null)
                return AudStatus.Undefined;

            // "NotMeasurable" and "CouldNotTest" both give CouldNotTest. No text gives NotHeard,
            // because ToXml writes NotHeard as "NoResponse".
            switch (element.Value)
            {
                case s_Unknown:
                    return AudStatus.Undefined;
                case "Normal":
                    return AudStatus.Heard;
                case "AlwaysResponse":
                    return AudStatus.BetterThan;
                case "NoResponse":
                    return AudStatus.NoResponse;
                case "NotMeasurable":
                    return AudStatus.CouldNotTest;
                case "DidNotTest":
                    return AudStatus.DidNotTest;
                case "CouldNotTest":
                    return AudStatus.CouldNotTest;
                case "User1":
                case "User2":
                case "User3":
                default:
                    return AudStatus.Undefined;
            }
        }


        /// <summary>
        /// Resolves the transducer manager from the service provider on every call. An empty name
        /// returns the first existing transducer with the given type and subtype, which is null
        /// when none matches, and nothing is created on that path. A named lookup tries the name
        /// itself, then the BC alias, and only then creates a new transducer.
        /// </summary>
        private static ITransducer FindTransducerByNoahId(string noahName, TransducerType type, TransducerSubType subType)
        {
            var transducerManager = SeldavexServiceProvider.Resolve<IAudCore>().TransducerManager;

            if (string.IsNullOrEmpty(noahName))
            {
                return transducerManager.Transducers.FirstOrDefault(n => n.Type == type && n.SubType == subType);
            }

            var transducer = transducerManager.FindTransducer(noahName);


            if (transducer == null)
            {
                // Reverses the export aliases in ToXml(ITransducer, int?). "B71" and "B72" look up
                // "BC71", and "B81" looks up "BC81", so an imported name finds the local
                // transducer it was written from.
                switch (noahName)
                {
                    case "B71":
                    case "B72":
                        transducer = transducerManager.FindTransducer("BC71");
                        break;

                    case "B81":
                        transducer = transducerManager.FindTransducer("BC81");
                        break;

                }
            }

            if (transducer != null)
                return transducer;

            // The resource id is taken from the Inserts subtype when present, otherwise from the
            // type. Boxing to object lets either enum be passed. An Undefined type is created as
            // AC, so with a null output element an unknown name still yields an AC transducer.
            var sub = subType == TransducerSubType.Inserts ? subType : (object)type;
            var resourceId = SuiteProps.ResourceEnumString(sub, true);

            return transducerManager.CreateTransducer(resourceId, type != TransducerType.Undefined ? type : TransducerType.AC, subType, TransducerFlags.None);
        }


        /// <summary>
        /// The transducer name and the signal output come from sibling elements chosen by
        /// isMasking. The output code supplies the type and subtype used for any fallback. A null
        /// element yields an empty name, so the first Undefined transducer is used or one is
        /// created.
        /// </summary>
        public static ITransducer ToTransducer(this XElement element, bool isMasking)
        {
            var targetName = element?.NoahAudElement(isMasking ? "MaskingTransducerType" : "StimulusTransducerType");
            var outputAttribute = element?.NoahAudElement(isMasking ? "MaskingSignalOutput" : "StimulusSignalOutput");

            // Type and subtype both come from the same output code. For example,
            // "InsertPhoneRight" gives AC and Inserts, while "BoneConductorLeft" gives Bone and an
            // Undefined subtype.
            var type = ToTransducerType(outputAttribute);
            var subType = ToTransducerSubType(outputAttribute);

            return FindTransducerByNoahId(targetName?.Value, type, subType);
        }

        public static TransducerType ToTransducerType(this XElement element)
        {
            if (element == null)
                return TransducerType.Undefined;

            // Only the long codes are recognised. Short forms such as "ACLeft" or "FFRight" give
            // Undefined, so FindTransducerByNoahId would create such a transducer as AC.
            switch (element.Value)
            {
                case "AirConductorLeft": return TransducerType.AC;
                case "InsertPhoneRight": return TransducerType.AC;
                case "AirConductorRight": return TransducerType.AC;
                case "AirConductorBinaural": return TransducerType.AC;
                case "InsertPhoneLeft": return TransducerType.AC;
                case "InsertPhoneBinaural": return TransducerType.AC;

                case "BoneConductorLeft": return TransducerType.Bone;
                case "BoneConductorRight": return TransducerType.Bone;
                case "BoneConductorBinaural": return TransducerType.Bone;

                case "FreeFieldBinaural": return TransducerType.FF;
                case "FreeFieldLeft": return TransducerType.FF;
                case "FreeFieldRight": return TransducerType.FF;

                default:
                    return TransducerType.Undefined;
            }
        }

        public static TransducerSubType ToTransducerSubType(this XElement element)
        {
            if (element == null)
                return TransducerSubType.Undefined;

            // Bone and free-field codes, and any other text, give Undefined. Only air and insert
            // codes carry a subtype.
            switch (element.Value)
            {
                case "AirConductorLeft":
                case "AirConductorRight":
                case "AirConductorBinaural":
                    return TransducerSubType.SupraAural;

                case "InsertPhoneLeft":
                case "InsertPhoneRight":
                case "InsertPhoneBinaural":
                    return TransducerSubType.Inserts;
            }
            return TransducerSubType.Undefined;
        }

        public static bool ToAided(this XElement element)
        {
            // Any text other than "UnAided" or "Unknown", including empty text, counts as aided.
            // Only a null element gives false without a text check.
            return element != null && element.Value != "UnAided" && element.Value != s_Unknown;
        }

        public static string ToNoahBandPerOctave(this int bandsPerOctave)
        {
            // Only 3, 6, 12 and 24 bands per octave have a code. Any other count, including 1,
            // gives "Undefined".
            switch (bandsPerOctave)
            {

                case 3:
                    return "OneThirdOctave";
                case 6:
                    return "OneSixthOctave";
                case 12:
                    return "OneTwelfthOctave";
                case 24:
                    return "OneTwentyFourthOctave";
                default:
                    return s_Undefined;
            }
        }


        public static string ToXml(this ImpSignalType type)
        {
            // Each written code equals its enum member name, so ToImpSignalType can parse it back
            // by name. Undefined and unlisted values are written as "PureTone" and therefore read
            // back as PureTone.
            switch (type)
            {

                case ImpSignalType.PureTone:
                    return "PureTone";
                case ImpSignalType.MultiTone:
                    return "MultiTone";
                case ImpSignalType.NarrowBandNoise:
                    return "NarrowBandNoise";
                case ImpSignalType.LowPassNoise:
                    return "LowPassNoise";
                case ImpSignalType.HighPassNoise:
                    return "HighPassNoise";
                default:
                    return "PureTone";
            }
        }

        public static string ToXml(this ImpOutputType type)
        {
            // Unlisted values, including Undefined, are written as "Ipsilateral". ToImpOutputType
            // then reads them back as Ipsi.
            switch (type)
            {

                case ImpOutputType.Ipsi:
                    return "Ipsilateral";
                case ImpOutputType.Contra:
                    return "Contralateral";
                default:
                    return "Ipsilateral";
            }
        }

        public static string ToXml(this TympResultType type)
        {
            // Bhigh and Blow are merged into "B" and read back as B. Unlisted values give null,
            // not a fallback code.
            switch (type)
            {
                case TympResultType.A:
                    return "A";
                case TympResultType.Ad:
                    return "AD";
                case TympResultType.As:
                    return "AS";
                case TympResultType.B:
                case TympResultType.Bhigh:
                case TympResultType.Blow:
                    return "B";
                case TympResultType.C:
                    return "C";
                case TympResultType.D:
                    return "D";
                case TympResultType.E:
                    return "E";
                default:
                    return null;
            }
        }

        public static ImpSignalType ToImpSignalType(this XElement value)
        {
            if (value == null)
                return ImpSignalType.Undefined;

            ImpSignalType type;
            // Parses by exact, case-sensitive member name. A numeric string also parses, becoming
            // that number cast to the enum.
            if (Enum.TryParse(value.Value, out type))
                return type;
            else
                return ImpSignalType.Undefined;
        }
        public static ImpOutputType ToImpOutputType(this XElement value)
        {
            if (value == null)
                return ImpOutputType.Undefined;

            switch (value.Value)
            {
                case "Ipsilateral":
                    return ImpOutputType.Ipsi;
                case "Contralateral":
                    return ImpOutputType.Contra;
                default:
                    return ImpOutputType.Undefined;
            }
        }

        public static TympResultType ToImpTympResultType(this XElement value)
        {
            if (value == null)
                return TympResultType.Undefined;

            // The two-letter codes are upper case ("AD", "AS"), matching what ToXml writes. Other
            // casings give Undefined.
            switch (value.Value)
            {
                case "A":
                    return TympResultType.A;
                case "AD":
                    return TympResultType.Ad;
                case "AS":
                    return TympResultType.As;
                case "B":
                    return TympResultType.B;
                case "C":
                    return TympResultType.C;
                case "D":
                    return TympResultType.D;
                case "E":
                    return TympResultType.E;
                default:
                    return TympResultType.Undefined;
            }
        }

        /// <summary>
        /// Rounds halves away from zero first and then formats with exactly fractionDigits places
        /// in the invariant culture. For example, 2.25 becomes "2.3" and 3 with zero digits becomes
        /// "3". Math.Round accepts only 0 to 15 digits, so values outside that range throw.
        /// </summary>
        public static string DoubleToString(this double v, int fractionDigits = 1)
        {
            var fmt = fractionDigits > 0 ? "0." + new string('0', fractionDigits) : "0";
            v = Math.Round(v, fractionDigits, MidpointRounding.AwayFromZero);
            return v.ToString(fmt, CultureInfo.InvariantCulture);
        }

        public static string ToXml(this FittingPrescriptionType rule)
        {
            // Rules missing from FittingRules, including None, are written as "User1".
            if (FittingRules.TryGetValue(rule, out var ans))
                return ans;

            return "User1";
        }

        public static FittingPrescriptionType ToFittingPrescriptionType(this string rule, string ruleName)
        {
            // Compares the text to the table values ignoring case. With no match, FirstOrDefault
            // returns a default pair whose Value is null, which the next check detects.
            var ans = FittingRules.FirstOrDefault(p => p.Value.Equals(rule, StringComparison.InvariantCultureIgnoreCase));

            if (ans.Value != null)
                return ans.Key;

            // Falls back to the enum name, ignoring case. For example, rule "User1" with ruleName
            // "Dsl" gives Dsl, and if both fail the result is None.
            if (!string.IsNullOrEmpty(ruleName) && Enum.TryParse(ruleName, true, out FittingPrescriptionType type))
                return type;

            return FittingPrescriptionType.None;
        }

        /// <summary>
        /// The single table behind both directions of the prescription mapping. Its eight values
        /// are distinct, so the reverse lookup is unambiguous, and a new entry here changes both
        /// export and import.
        /// </summary>
        private static readonly Dictionary<FittingPrescriptionType, string> FittingRules = new Dictionary<FittingPrescriptionType, string>()
        {
            { FittingPrescriptionType.Pogo1,"POGO" },
            { FittingPrescriptionType.Pogo2,"POGOII" },
            { FittingPrescriptionType.NalR, "NAL" },
            { FittingPrescriptionType.NalRp, "NALProf" },
            { FittingPrescriptionType.Dsl, "DSL" },
            { FittingPrescriptionType.Berger,"Berger" },
            { FittingPrescriptionType.HalfGain, "HalfGain" },
            { FittingPrescriptionType.ThirdGain, "ThirdGain" },
       };
        public static string ToFractionString(this double v, int fractionDigits = 1)
        {
            return DoubleToString(v, fractionDigits);
        }

        /// <summary>
        /// A null value is formatted as zero, so null with one digit gives "0.0" rather than an
        /// empty string.
        /// </summary>
        public static string ToFractionString(this double? v, int fractionDigits = 1)
        {
            return DoubleToString(v.GetValueOrDefault(), fractionDigits);
        }

        /// <summary>
        /// The integer is widened to double before formatting, so 5 with the default one digit
        /// gives "5.0".
        /// </summary>
        public static string ToFractionString(this int v, int fractionDigits = 1)
        {
            return DoubleToString(v, fractionDigits);
        }

        public static string ToFractionString(this int? v, int fractionDigits = 1)
        {
            return DoubleToString(v.GetValueOrDefault(), fractionDigits);
        }
        #endregion
    }
}
