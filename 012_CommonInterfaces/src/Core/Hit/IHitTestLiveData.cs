/*
 * Facet that raises LiveDataReady with an array of probe points.
 */
using Common.Interfaces.Core.Common;
using System;

namespace Common.Interfaces.Core.Hit
{
    public interface IHitTestLiveData
    {
        event Action<ProbePoint[]> LiveDataReady;
    }
}
