/*
 * Stores the REUR signal choices under their own group: a checkbox list and a default, both
 * limited to four REM speech signal types. Signals starts empty and, with no deserialization hook,
 * stays empty until filled. The default REM_Speech_ICRA_Noise is the first of the four offered
 * values.
 */
using Common.Config.Attributes;
using Common.Config.Properties;
using Common.Config.TestSettings.Common;
using Common.Interfaces;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Collections;

namespace Common.Config.TestSettings.Rem.Common
{
    public class SignalReurSettings : Settings, ISignalSettings
    {
        [Label(nameof(StringTable.Signals_Desc))]
        [AvailableValues(SignalType.REM_Speech_ICRA_Noise,
            SignalType.REM_Speech, SignalType.REM_Speech_Shaped_Noise_75,
            SignalType.REM_Speech_Shaped_Noise_65)]
        [View(ViewType.ListCheckbox)]
        [Group(nameof(StringTable.Signal_Reur_Group))]

        public AsyncObservableCollection<SignalType> Signals
        {
            get { return m_signals; }
            set { SetProperty(value, ref m_signals); }
        }

        [Label(nameof(StringTable.DefaultSignal_Desc))]
        [AvailableValues(SignalType.REM_Speech_ICRA_Noise,
            SignalType.REM_Speech, SignalType.REM_Speech_Shaped_Noise_75,
            SignalType.REM_Speech_Shaped_Noise_65)]
        [View(ViewType.ComboBox)]
        [Group(nameof(StringTable.Signal_Reur_Group))]
        public SignalType DefaultSignal
        {
            get { return m_defaultSignal; }
            set { SetProperty(value, ref m_defaultSignal); }
        }

        /// <summary>
        /// Nothing here keeps DefaultSignal inside this list, so a default that is later unchecked
        /// stays selected.
        /// </summary>
        private AsyncObservableCollection<SignalType> m_signals = new AsyncObservableCollection<SignalType>();
        private SignalType m_defaultSignal = SignalType.REM_Speech_ICRA_Noise;
    }
}
