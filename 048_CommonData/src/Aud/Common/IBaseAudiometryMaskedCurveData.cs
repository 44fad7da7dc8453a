/*
 * Extends the base curve contract with a read-only HaveMasked flag and masking ear, signal and
 * transducer.
 */
using Common.Interfaces.Enums;

namespace Common.Data.Aud.Common
{
    public interface IBaseAudiometryMaskedCurveData : IBaseAudiometryCurveData
    {
        bool HaveMasked { get; }
        Earside MaskingEarside { get; set; }
        SignalType MaskingSignal { get; set; }

        TransducerData MaskingTransducerData { get; set; }
    }
}
