namespace Common.Interfaces.Enums
{
    /// <summary>
    /// How a logged VRA trial counts: a response (present), no response (absent, or none up to the
    /// limit), scored (either of them), and how it scores the audiogram point.
    /// </summary>
    public static class VRAResultExtensions
    {
        public static bool IsResponse(this VRAResult result) => result == VRAResult.Present;

        public static bool IsNoResponse(this VRAResult result) =>
            result == VRAResult.Absent || result == VRAResult.NoResponseStopPlay || result == VRAResult.Limit;

        public static bool IsScored(this VRAResult result) => result.IsResponse() || result.IsNoResponse();

        /// <summary>A trial of the test proper: not a conditioning, pruned or empty one.</summary>
        public static bool IsTestValid(this VRAResult result) =>
            result != VRAResult.Undefined && result != VRAResult.Conditioning && result != VRAResult.Prune && result != VRAResult.Placeholder;

        /// <summary>Whether the result, given by hand, replaces the last logged one.</summary>
        public static bool CanReplace(this VRAResult result, VRAResult last) => result != VRAResult.Undefined && result != last;

        /// <summary>Whether the result scores the audiogram point.</summary>
        public static bool CanScore(this VRAResult result) => result.IsScored();

        public static AudStatus ToAudStatus(this VRAResult result)
        {
            switch (result)
            {
                case VRAResult.Present:
                    return AudStatus.Heard;
                case VRAResult.Absent:
                    return AudStatus.NotHeard;
                case VRAResult.NoResponseStopPlay:
                case VRAResult.Limit:
                    return AudStatus.NoResponse;
                case VRAResult.Uncertain:
                    return AudStatus.Uncertain;
            }
            return AudStatus.Undefined;
        }

        public static VRAResult ToVRAResult(this AudStatus status)
        {
            switch (status)
            {
                case AudStatus.Heard:
                    return VRAResult.Present;
                case AudStatus.NotHeard:
                    return VRAResult.Absent;
                case AudStatus.NoResponse:
                    return VRAResult.NoResponseStopPlay;
                case AudStatus.Uncertain:
                    return VRAResult.Uncertain;
            }
            return VRAResult.Undefined;
        }
    }
}
