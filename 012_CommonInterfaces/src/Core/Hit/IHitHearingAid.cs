/*
 * Holds the hearing aid's circuit type and two frequency sets, HfaFrequencies and AgcFrequencies.
 */
using Common.Interfaces.Enums;
using System.Collections.Generic;

namespace Common.Interfaces.Core.Hit
{
    public interface IHitHearingAid
    {
        HiCircuitType CircuitType { get; set; }
        IEnumerable<int> HfaFrequencies { get; set; }
        IEnumerable<int> AgcFrequencies { get; set; }
    }
}
