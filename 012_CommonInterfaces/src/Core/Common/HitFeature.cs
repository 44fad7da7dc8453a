/*
 * Names Hit features, currently only ApiOnly, whose Description is "HitApiOnly".
 */
using System.ComponentModel;

namespace Common.Interfaces.Core.Common
{
    public enum HitFeature
    {
        [Description("HitApiOnly")]
        ApiOnly
    }
}
