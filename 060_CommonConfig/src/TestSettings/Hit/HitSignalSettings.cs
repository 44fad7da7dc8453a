/*
 * Stores which test signals the Hit module offers and which one is preselected, both chosen from
 * the same twelve SignalType values: Signals as a checkbox list and DefaultSignal as a combo box.
 * A newly constructed instance has an empty Signals list, and only deserialization fills it with
 * four defaults when the loaded list is empty.
 */
using System.Runtime.Serialization;
using Common.Config.Attributes;
using Common.Config.Properties;
using Common.Config.TestSettings.Common;
using Common.Interfaces;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Collections;

namespace Common.Config.TestSettings.Hit
{
    public class HitSignalSettings:Settings, ISignalSettings
    {
        [Label(nameof(StringTable.Signals_Desc))]
        [AvailableValues(SignalType.Speech_And_ISTS_Noise, SignalType.REM_Speech,
            SignalType.REM_Speech_ICRA_Noise, SignalType.REM_Speech_Shaped_Noise_75, SignalType.REM_Speech_Shaped_Noise_65,
            SignalType.REUR_Speech, SignalType.REM_Speech_Shaped_Noise_55, SignalType.Ists,
            SignalType.Speech_Shaped_Noise_65, SignalType.None, SignalType.Only_Noise, SignalType.Speech_In_Quiet)]
        [View(ViewType.ListCheckbox)]
        [Group(nameof(StringTable.Signal_Group))]
        public AsyncObservableCollection<SignalType> Signals
        {
            get { return m_signals; }
            set { SetProperty(value, ref m_signals); }
        }

        [Label(nameof(StringTable.DefaultSignal_Desc))]
        [AvailableValues(SignalType.Speech_And_ISTS_Noise, SignalType.REM_Speech,
            SignalType.REM_Speech_ICRA_Noise, SignalType.REM_Speech_Shaped_Noise_75, SignalType.REM_Speech_Shaped_Noise_65,
            SignalType.REUR_Speech, SignalType.REM_Speech_Shaped_Noise_55, SignalType.Ists,
            SignalType.Speech_Shaped_Noise_65, SignalType.None, SignalType.Only_Noise, SignalType.Speech_In_Quiet)]
        [View(ViewType.ComboBox)]
        [Group(nameof(StringTable.Signal_Group))]
        public SignalType DefaultSignal
        {
            get { return m_defaultSignal; }
            set { SetProperty(value, ref m_defaultSignal); }
        }

        private AsyncObservableCollection<SignalType> m_signals = new AsyncObservableCollection<SignalType>();
        /// <summary>
        /// The default signal is also the first of the four entries added on deserialization, so
        /// after such a load it appears among the checked signals.
        /// </summary>
        private SignalType m_defaultSignal = SignalType.Speech_And_ISTS_Noise;

        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            // Runs after Json.NET has populated the fields, so an empty saved list, or one missing
            // from the JSON, is replaced by these four signals in this order; a user who clears
            // every signal gets these four back on the next load.
            if(m_signals.Count ==0)
            {
                m_signals.Add(SignalType.Speech_And_ISTS_Noise);
                m_signals.Add(SignalType.REM_Speech_ICRA_Noise);
                m_signals.Add(SignalType.Speech_In_Quiet);
                m_signals.Add(SignalType.Only_Noise);
            }
        }
    }
}
