/*
 * A Hit test run over a settable frequency list, returning a list of results, each holding a
 * frequency and attack and release data. Each side has an optional start time, an optional time
 * and a point array. BaseLevel and LevelStep are read-only.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Common.Interfaces.Core.Hit
{
    public interface IAttackReleaseResult
    {
        int Frequency { get; }
        IAttackReleaseResultData Attack { get; }
        IAttackReleaseResultData Release { get; }
    }

    public interface IAttackReleaseResultData
    {
        /// <summary>
        /// Nullable, so a missing time stays null rather than reading as zero.
        /// </summary>
        double? Time { get; }
        double? StartTime { get; }
        AttackReleasePoint[] Points { get; }
    }

    public interface IAttackReleaseTest : IHitTest, INotifyPropertyChanged
    {
        IList<int> Frequencies { get; set; }

        IList<IAttackReleaseResult> ResultAttackRelease { get; }

        double BaseLevel { get; }
        double LevelStep { get; }
    }
}
