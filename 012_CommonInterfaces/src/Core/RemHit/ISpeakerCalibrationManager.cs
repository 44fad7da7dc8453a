/*
 * Keeps the observable list of speaker calibrations, finds one by Guid and saves the list.
 */
using Seldavex.MvvmTools.Collections.Interfaces;
using System;

namespace Common.Interfaces.Core.RemHit
{
    public interface ISpeakerCalibrationManager
    {
        IObservableCollection<ISpeakerCalibration> SpeakerCalibrations { get; }
        ISpeakerCalibration GetSpeakerCalibration(Guid guid);
        void Save();
    }
}
