using System;
using System.Linq;

namespace Common.Interfaces.Enums
{
    /// <summary> Extensions for immediate <see cref="AccessLevel"/> checks </summary>
    public static class AccessLevelExtensions
    {
        /// <summary> what could a <paramref name="l"/> do in context of another <see cref="user"/> </summary>
        public static bool CanModifyUser(this AccessLevel l)
        {
            // These checks rely on the numeric order of AccessLevel; reordering the enum changes
            // every permission. The administrator, who creates users, also edits and deletes them.
            return l >= AccessLevel.Administrator;
        }

        /// <summary> what could a <paramref name="l"/> create as a new user </summary>
        public static bool CanCreateUsers(this AccessLevel l)
        {
            // Administrator is listed by itself, so it passes here even if it ranks below Manager.
            return l == AccessLevel.Administrator || l >= AccessLevel.Manager;
        }

        public static bool CanCalibrate(this AccessLevel l)
        {
            return l >= AccessLevel.Calibrator;
        }

        public static bool CanLoadCalibration(this AccessLevel l)
        {
            // Loading a calibration needs Manager, while calibrating and deleting need only
            // Calibrator.
            return l >= AccessLevel.Manager;
        }

        public static bool CanDeleteCalibration(this AccessLevel l)
        {
            return l >= AccessLevel.Calibrator;
        }

        public static bool CanChangeAccess(this AccessLevel l)
        {
            return l >= AccessLevel.Manager;
        }

        public static bool CanSupervise(this AccessLevel l)
        {
            return l >= AccessLevel.Manager;
        }

        public static bool CanManage(this AccessLevel l)
        {
            return l >= AccessLevel.Developer;
        }

        public static AccessLevel Min(this AccessLevel l, AccessLevel l2)
        {
            // Compares the numeric rank, so the result is the less privileged level.
            return (AccessLevel)Math.Min((int)l, (int)l2);
        }

        public static AccessLevel Max(this AccessLevel l, AccessLevel l2)
        {
            return (AccessLevel)Math.Max((int)l, (int)l2);
        }
    }

    /// <summary>Extension to <see cref="AudioMode"/> to simply some switch code that would be further away from the ability to test audiometry data in dBHL.</summary>
    public static class AudioModeExtensions
    {
        /// <summary> Return true if the <paramref name="audioMode"/> is for tests measured in HL </summary>
        public static bool IsHL(this AudioMode audioMode)
        {
            return audioMode == AudioMode.HL;
        }

        /// <summary> Return true if the <paramref name="audioMode"/> is for tests measured in SPL </summary>
        public static bool IsSPL(this AudioMode audioMode)
        {
            return audioMode == AudioMode.SPL;
        }
        public static AudioMode ToAudioMode(this TestAudioMode testAudioMode, TransducerType transducerType)
        {
            // SPLforFF gives SPL only for a free-field transducer and HL for any other; unknown
            // modes also give HL.
            switch (testAudioMode)
            {
                case TestAudioMode.HL:
                    return AudioMode.HL;
                case TestAudioMode.SPL:
                    return AudioMode.SPL;
                case TestAudioMode.SPLforFF:
                    if (transducerType.IsFF())
                    {
                        return AudioMode.SPL;
                    }
                    break;
            }
            return AudioMode.HL;
        }
        public static AudioMode ToAudioMode(this TestAudioMode testAudioMode, OutputType outputType)
        {
            return testAudioMode.ToAudioMode(outputType.TransducerType());
        }
        /// <summary> Return true if the <paramref name="audioMode"/> is for tests measured in SL (absolute dBFS / SPLforBC) </summary>
        public static bool IsAbsolute(this AudioMode audioMode)
        {
            // None is treated as absolute together with Absolute.
            return audioMode == AudioMode.Absolute || audioMode == AudioMode.None;
        }
    }
    public static class AutoAudiometryTestMethodExtensions
    {
        public static bool IsAscending(this AutoAudiometryTestMethod m)
        {
            return m == AutoAudiometryTestMethod.Ascending;
        }

        public static bool IsLikeAscending(this AutoAudiometryTestMethod m)
        {
            // Every method other than Bracketing counts as ascending-like, including any added
            // later.
            return m != AutoAudiometryTestMethod.Bracketing;
        }

        public static bool IsBracketing(this AutoAudiometryTestMethod m)
        {
            return m == AutoAudiometryTestMethod.Bracketing;
        }
    }

    /// <summary>Extensions for the <see cref="Commands"/> enum.</summary>
    public static class CommandsExtensions
    {
        /// <summary> return true if the command is <see cref="Commands.Noop"/> </summary>
        public static bool IsNoop(this Commands command)
        {
            return command == Commands.Noop;
        }
    }

    public static class HearingIsntrumentExtensions
    {
        public static bool HaveTube(this HiType hiType)
        {
            // Only BTE, BODY and OPEN instruments have a tube; all other types give false.
            switch (hiType)
            {
                case HiType.BTE:
                case HiType.BODY:
                case HiType.OPEN:
                    return true;
                default:
                    return false;
            }
        }
    }

    public static class InterpolationMethodExtension
    {
        /// <summary>Return true if <paramref name="ip"/> is able to interpolate</summary>
        public static bool CanInterpolate(this InterpolationMethod ip)
        {
            // Both Undefined and None mean no interpolation.
            return (ip != InterpolationMethod.Undefined && ip != InterpolationMethod.None);
        }
    }
}
