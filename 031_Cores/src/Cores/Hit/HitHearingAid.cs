using System.Collections.Generic;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Enums;

namespace Cores.Hit
{
    /// <summary>
    /// The hearing aid under test: the frequencies its HFA and AGC averages use.
    /// </summary>
    public class HitHearingAid : IHitHearingAid
    {
        public HiCircuitType CircuitType { get; set; }

        public IEnumerable<int> HfaFrequencies { get; set; }

        public IEnumerable<int> AgcFrequencies { get; set; }
    }
}
