/*
 * Facet for results given as probe point arrays plus an optional ResultHfa.
 */
using Common.Interfaces.Core.Common;

namespace Common.Interfaces.Core.Hit
{
    public interface IHitTestProbePointsResult
    {
        ProbePoint[] ResultData { get; }
        double? ResultHfa { get; }
    }
}
