/*
 * Masked audiometry curve that also carries a settable ThresholdType.
 */
using Common.Data.Aud.Common;
using Common.Interfaces.Enums;
using System.ComponentModel;

namespace Common.Data.Aud.Audiometry
{
    public interface IToneAudiometryCurveData : IBaseAudiometryMaskedCurveData, INotifyPropertyChanged
    {
        ThresholdType ThresholdType { get; set; }
    }
}
