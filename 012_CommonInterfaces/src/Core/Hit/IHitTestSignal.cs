/*
 * Facet that lets a test's signal be chosen from HitSignalType.
 */
using Common.Interfaces.Core.Common;

namespace Common.Interfaces.Core.Hit
{
    public interface IHitTestSignal
    {
        HitSignalType SignalType { get; set; }
    }
}
