using Common.Config.Attributes;
using JetBrains.Annotations;
using Common.Config.TestSettings.Rem.Common;
using System.ComponentModel;
using LG = Localization.Suite.Config;

namespace Common.Config.TestSettings.Rem
{
    /// <summary>
    /// IRemSpeechOGramOverlaySettings
    /// </summary>
    public interface IRemSpeechOGramOverlaySettings : INotifyPropertyChanged
    {
        /// <summary>
        /// ShowSpeechOGram
        /// </summary>
        bool ShowSpeechOGram { get; set; }

        /// <summary>Half width [dB] of a speech-o-gram target band where the prescription gives no range.</summary>
        int DefaultSpeechOGramOffset { get; }
    }
}
