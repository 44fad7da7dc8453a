using System.Collections.Generic;
using System.ComponentModel;

namespace Common.Interfaces.Core.Hit
{
    public interface IReferenceGainTest : IHitTest, INotifyPropertyChanged
    {
        /// <summary>
        /// Gain and TargetGain are null until they have been measured.
        /// </summary>
        double? Gain { get; }
        double? TargetGain { get; }
        bool CanSkip { get; }
        /// <summary>
        /// When AutoStop is true, the test stops on its own.
        /// </summary>
        bool AutoStop { get; set; }
        /// <summary>
        /// The frequencies the gain is measured at; null takes the aid's HFA frequencies.
        /// </summary>
        IList<int> Frequencies { get; set; }
    }
}
