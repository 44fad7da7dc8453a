/*
 * Describes a speech test that raises property-change notifications. Its level can be set, while
 * its second level, ear side, transducer, aided state and settings are read-only.
 */
using System.ComponentModel;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.Speech;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;

namespace Modules.AudBaseModule.ViewModels
{
    public interface ISpeechTest : INotifyPropertyChanged
    {
        int         Level { get; set; }
        int         Level2 { get; }
        Earside     Earside { get; }
        ITransducer Transducer { get; }
        bool        IsAided { get; }
        AudSettings AudSettings { get; }
        SpeechNormCurveSettings SpeechNormCurveSettings { get; }
    }
}
