/*
 * Two microphones with fixed numeric values plus Undefined at zero, linked to RemHitMics.
 */
using Common.Interfaces.Core.RemHit;
using Seldavex.MvvmTools.Converters;

namespace Common.Interfaces.Core.Hit
{
    [ParentEnum(typeof(RemHitMics))]
    public enum HitMics
    {
        Undefined = 0,
        RefMic = 24,
        CouplerMic = 20,
    }
}
