/*
 * Holds the signal choices of the live speech map: which signals may be selected, which one is
 * preselected at test start and whether a reset restarts file or CD playback. Signals and
 * DefaultSignal offer the same fourteen values. Both name ExcludedSignals in their ExcludedValues
 * attribute, which ties both choices to the hardware check made there.
 */
using System.Collections.Generic;
using Common.Config.Attributes;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Newtonsoft.Json;

namespace Common.Config.TestSettings.Rem.Lsm
{
    public class SignalLsmSettings : Settings, ISignalSettings
    {
        /// <summary>
        /// Starts with four of the offered signals selected; the preselected default, Speech, is
        /// one of them.
        /// </summary>
        private AsyncObservableCollection<SignalType> m_signals = new AsyncObservableCollection<SignalType>
            {SignalType.PinkNoise, SignalType.SpeechNR4, SignalType.Speech, SignalType.Microphone};

        private SignalType m_defaultSignal = SignalType.Speech;

        /// <summary>
        ///     List of LSM signals, that may be selected
        /// </summary>
        [Group("Signal_Group")]
        [AvailableValues(SignalType.PinkNoise, SignalType.WordsSSpeakwRN,
            SignalType.SpeechNR4, SignalType.NR4Right, SignalType.NR4Left,
            SignalType.WordsSpeechweightedWhitenoise, SignalType.Passage, SignalType.PassageRight, SignalType.PassageLeft,
            SignalType.Harking, SignalType.HarkingRight, SignalType.Speech, SignalType.Microphone, SignalType.Cd)]
        [ExcludedValues("ExcludedSignals")]
        [View(ViewType.ListCheckbox)]
        [Label("Signals_Desc")]
        public AsyncObservableCollection<SignalType> Signals
        {
            get { return m_signals; }
            set => SetProperty(value, ref m_signals);
        }

        /// <summary>
        ///     List of ignored signals, that should not be shown
        /// </summary>
        [DoNotShow]
        [JsonIgnore]
        public IList<SignalType> ExcludedSignals
        {
            get
            {
                // The hardware manager is looked up on every read, and a new list is built each
                // time.
                var hardwareManager = SuiteProps.Resolve<IHardwareManager>();
                // Comparing with false makes a missing manager and an available CD drive both
                // return null, so only a resolved manager that reports no CD drive yields the
                // one-entry list containing Cd.
                if (hardwareManager?.IsCdRomAvailable == false)
                {
                    return new List<SignalType> {SignalType.Cd};
                }

                return null;
            }
        }

        /// <summary>
        /// Defaults to false and, unlike Signals and DefaultSignal, carries no Group or Label
        /// attribute.
        /// </summary>
        private bool m_resetMediaPlayer;
        /// <summary>Whether a reset of the live speech map restarts a digital (file, CD) signal too.</summary>
        public bool ResetMediaPlayer
        {
            get { return m_resetMediaPlayer; }
            set { SetProperty(value, ref m_resetMediaPlayer); }
        }

        /// <summary>
        ///     Specifies the signals, that is selected at test start
        /// </summary>
        [Group("Signal_Group")]
        [Label("DefaultSignal_Desc")]
        [AvailableValues(SignalType.PinkNoise, SignalType.WordsSSpeakwRN,
            SignalType.SpeechNR4, SignalType.NR4Right, SignalType.NR4Left,
            SignalType.WordsSpeechweightedWhitenoise, SignalType.Passage, SignalType.PassageRight, SignalType.PassageLeft,
            SignalType.Harking, SignalType.HarkingRight, SignalType.Speech, SignalType.Microphone, SignalType.Cd)]
        [ExcludedValues("ExcludedSignals")]

        [View(ViewType.ComboBox)]
        public SignalType DefaultSignal
        {
            get { return m_defaultSignal; }
            set => SetProperty(value, ref m_defaultSignal);
        }
    }
}
