/*
 * Turns a release channel into its upper-case display name, spelling PreRelease with a hyphen as
 * PRE-RELEASE.
 */
using System;

namespace Common.Interfaces.Enums
{
    public static class ReleaseChannelExtensions
    {
        public static string ToName(this ReleaseChannel rc)
        {
            if (rc == ReleaseChannel.PreRelease)
            {
                return "PRE-RELEASE";
            }
            return rc.ToString().ToUpperInvariant();
        }
    }
}
