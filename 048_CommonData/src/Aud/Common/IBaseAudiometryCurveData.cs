/*
 * Common contract for audiometry curves: ear side, signal, audio mode, pulsed and aided flags, and
 * transducer data, plus change notification and cloning.
 */
using System;
using System.ComponentModel;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;

namespace Common.Data.Aud.Common
{
    public interface IBaseAudiometryCurveData : IData, INotifyPropertyChanged, ICloneable
    {
        Earside Earside { get; set; }
        SignalType Signal { get; set; }
        AudioMode AudioMode { get; set; }
        bool IsPulsed { get; set; }
        bool IsAided { get; set; }

        TransducerData TransducerData { get; set; }
    }
}
