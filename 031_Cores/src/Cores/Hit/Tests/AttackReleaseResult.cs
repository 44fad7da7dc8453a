/*
 * Holds the attack and release results of one frequency. Each side has its own data object,
 * created with the result and never replaced, whose time, start time and points are set
 * separately.
 */
using Common.Interfaces.Core.Hit;

namespace Cores.Hit.Tests
{
    /// <summary>
    /// Attack and release data of one frequency.
    /// </summary>
    internal class AttackReleaseResult : IAttackReleaseResult
    {
        public int Frequency { get; set; }

        public IAttackReleaseResultData Attack { get; } = new AttackReleaseResultData();

        public IAttackReleaseResultData Release { get; } = new AttackReleaseResultData();
    }

    internal class AttackReleaseResultData : IAttackReleaseResultData
    {
        public double? Time { get; set; }

        public double? StartTime { get; set; }

        public AttackReleasePoint[] Points { get; set; }
    }
}
