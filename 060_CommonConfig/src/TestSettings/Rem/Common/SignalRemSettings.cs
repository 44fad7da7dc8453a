/*
 * Stores the signals offered for REM and the preselected one: Signals as a checkbox list and
 * DefaultSignal as a combo box, both limited to the same eleven SignalType values under the Signal
 * group. These are the Hit module's choices without Speech_And_ISTS_Noise. Unlike
 * HitSignalSettings there is no deserialization hook, so an empty Signals list stays empty after
 * loading.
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
    public class SignalRemSettings : Settings, ISignalSettings
    {
        [Label(nameof(StringTable.Signals_Desc))]
        [AvailableValues(SignalType.REM_Speech_ICRA_Noise, SignalType.REM_Speech,
            SignalType.REM_Speech_Shaped_Noise_75, SignalType.REM_Speech_Shaped_Noise_65,
            SignalType.REM_Speech_Shaped_Noise_55, SignalType.REUR_Speech,
            SignalType.Ists, SignalType.Speech_Shaped_Noise_65,
            SignalType.None, SignalType.Only_Noise, SignalType.Speech_In_Quiet)]
        [View(ViewType.ListCheckbox)]
        [Group(nameof(StringTable.Signal_Group))]

        public AsyncObservableCollection<SignalType> Signals
        {
            get { return m_signals; }
            set { SetProperty(value, ref m_signals); }
        }

        [Label(nameof(StringTable.DefaultSignal_Desc))]
        [AvailableValues(SignalType.REM_Speech_ICRA_Noise, SignalType.REM_Speech,
            SignalType.REM_Speech_Shaped_Noise_75, SignalType.REM_Speech_Shaped_Noise_65,
            SignalType.REM_Speech_Shaped_Noise_55, SignalType.REUR_Speech,
            SignalType.Ists, SignalType.Speech_Shaped_Noise_65,
            SignalType.None, SignalType.Only_Noise, SignalType.Speech_In_Quiet)]
        [View(ViewType.ComboBox)]
        [Group(nameof(StringTable.Signal_Group))]
        public SignalType DefaultSignal
        {
            get { return m_defaultSignal; }
            set { SetProperty(value, ref m_defaultSignal); }
        }

        /// <summary>
        /// Starts empty and is filled only by assignment, by loading or by changes made through the
        /// collection.
        /// </summary>
        private AsyncObservableCollection<SignalType> m_signals = new AsyncObservableCollection<SignalType>();
        /// <summary>
        /// Speech_In_Quiet is preselected even while Signals is empty, since nothing here requires
        /// the default to be one of the checked signals.
        /// </summary>
        private SignalType m_defaultSignal = SignalType.Speech_In_Quiet;
    }
}
