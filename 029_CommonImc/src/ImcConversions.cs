/*
 * Extension methods that map IMC2 enum values (signal, measurement kind, vocal effort, resolution,
 * averaging, side) onto the suite's enums, and map the suite's test and ear onto IMC2 values. Each
 * method is a single switch with a fallback for input it does not list: None, Both, BothAtOnce, or
 * null where the core is to keep its own setting. CanPlay builds on ToSignal, and the other
 * methods stand alone.
 */
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Himsa.IMC2.DataDefinitions;

namespace Common.Imc
{
    /// <summary>
    /// Translates the IMC2 measurement definitions into the suite's REM settings and back.
    /// </summary>
    internal static class ImcConversions
    {
        /// <summary>The suite's signal for an IMC2 signal; None for a signal the suite has not (Burst).</summary>
        public static SignalType ToSignal(this TSignalType type)
        {
            // MaleVoice, LiveVoice and OutputPressure map to suite values with other names
            // (Speech, Microphone and ToneSweep); the other five listed types keep their names.
            switch (type)
            {
                case TSignalType.MaleVoice: return SignalType.Speech;
                case TSignalType.Ists: return SignalType.Ists;
                case TSignalType.Icra: return SignalType.Icra;
                case TSignalType.PinkNoise: return SignalType.PinkNoise;
                case TSignalType.WhiteNoise: return SignalType.WhiteNoise;
                case TSignalType.SpeechNoise: return SignalType.SpeechNoise;
                case TSignalType.LiveVoice: return SignalType.Microphone;
                case TSignalType.OutputPressure: return SignalType.ToneSweep;
                default: return SignalType.None;
            }
        }

        /// <summary>True for a signal that the device plays itself (not a live voice).</summary>
        public static bool CanPlay(this TSignalType type)
        {
            // Traced: PinkNoise maps to PinkNoise and gives true, while an unlisted type maps to
            // None and gives false. LiveVoice's Microphone is then judged by IsMicrophone.
            var signal = type.ToSignal();
            return signal != SignalType.None && !signal.IsMicrophone();
        }

        /// <summary>
        /// The IMC2 measurement kind as the suite's test: RealEar becomes REUR and PostframeMPO
        /// becomes MPO. Any kind that is not listed gives TestId.None.
        /// </summary>
        public static TestId ToTestId(this TMeasurementIdentification identification)
        {
            switch (identification)
            {
                case TMeasurementIdentification.RealEar: return TestId.REUR;
                case TMeasurementIdentification.EarPlug: return TestId.EarPlug;
                case TMeasurementIdentification.HearingAid: return TestId.HearingAid;
                case TMeasurementIdentification.EarMold: return TestId.EarMold;
                case TMeasurementIdentification.OpenFit: return TestId.OpenFit;
                case TMeasurementIdentification.OpenFitUnaided: return TestId.OpenFitUnaided;
                case TMeasurementIdentification.OmniShield: return TestId.OmniShield;
                case TMeasurementIdentification.PostframeMPO: return TestId.MPO;
                default: return TestId.None;
            }
        }

        /// <summary>Null leaves the core's own vocal effort.</summary>
        public static VocalEffortType? ToVocalEffort(this TVocalEffort effort)
        {
            switch (effort)
            {
                case TVocalEffort.Normal: return VocalEffortType.Normal;
                case TVocalEffort.Raised: return VocalEffortType.Raised;
                case TVocalEffort.Loud: return VocalEffortType.Loud;
                case TVocalEffort.Shout: return VocalEffortType.Shout;
                default: return null;
            }
        }

        /// <summary>n for 1/n octave bands; null leaves the core's setting.</summary>
        public static int? ToOctaveDivider(this TMeasurementResolution resolution)
        {
            // For example, _13_of_Octave gives 3 (third-octave bands) and _18_of_Octave gives 8.
            switch (resolution)
            {
                case TMeasurementResolution.FullOctave: return 1;
                case TMeasurementResolution._13_of_Octave: return 3;
                case TMeasurementResolution._14_of_Octave: return 4;
                case TMeasurementResolution._18_of_Octave: return 8;
                default: return null;
            }
        }

        /// <summary>
        /// Both exponential IMC2 types give Exponential, and linear averaging gives Ltas. Any other
        /// type gives AveragingMode.None rather than null, so this method never returns null.
        /// </summary>
        public static AveragingMode? ToAveragingMode(this TAveragingType type)
        {
            switch (type)
            {
                case TAveragingType.MeanOfExp:
                case TAveragingType.StandardExpAveraging:
                    return AveragingMode.Exponential;
                case TAveragingType.LinearAveraging:
                    return AveragingMode.Ltas;
                default:
                    return AveragingMode.None;
            }
        }

        /// <summary>The probe gain for the levels a test gives: low for the loud MPO test.</summary>
        public static GainHintType? ToGainHint(this TestId testId)
        {
            // Never null: every test other than MPO, TestId.None included, gets the Normal hint.
            return testId == TestId.MPO ? GainHintType.Low : GainHintType.Normal;
        }

        public static Earside ToEarside(this TSide side)
        {
            // Any side other than Left and Right, BothAtOnce among them, gives Both.
            switch (side)
            {
                case TSide.Left: return Earside.Left;
                case TSide.Right: return Earside.Right;
                default: return Earside.Both;
            }
        }

        public static TSide ToTSide(this Earside earside)
        {
            // Both, None and any other value give BothAtOnce, so Earside.None comes back through
            // ToEarside as Both.
            switch (earside)
            {
                case Earside.Left: return TSide.Left;
                case Earside.Right: return TSide.Right;
                default: return TSide.BothAtOnce;
            }
        }
    }
}
