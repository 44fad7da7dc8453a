/*
 * A Hit test and IMeasurement bounded by low and high frequency ranges; ResultReady delivers an
 * IEqualization, and there is a separate verification run.
 */
using System;
using Common.Interfaces.Core.Common;
using System.ComponentModel;
using Common.Interfaces.Core.RemHit;

namespace Common.Interfaces.Core.Hit
{
    public interface ISpeakerCalibrationTest : IHitTest, INotifyPropertyChanged, IMeasurement
    {
        LowFrequencyRange LowFrequencyRange { get; set; }
        HighFrequencyRange HighFrequencyRange { get; set; }

        HitTestState State {get;set;}

        event Action<IEqualization> ResultReady;

        void StartVerification();
        bool IsVerifying { get; }
    }
}
