using Common.Interfaces.Core.Common;
using System.Collections.Generic;
using System.ComponentModel;

namespace Common.Interfaces.Core.Hit
{
    public interface IInputOutputTest : IHitTest, INotifyPropertyChanged, IHitTestLiveData
    {
        IList<int> Frequencies { get; set; }
        /// <summary>
        /// LevelStart and LevelStep are integer dB values that define the input level sweep.
        /// </summary>
        int LevelStep { get; set; }
        int LevelStart { get; set; }
        bool UseTrueRms { get; set; }

        /// <summary>
        /// There is one array per frequency, in the same order as Frequencies.
        /// </summary>
        IList<ProbePoint[]> ResultData { get; } // presentation for each frequency point according to level (same order as Levels)
    }
}
