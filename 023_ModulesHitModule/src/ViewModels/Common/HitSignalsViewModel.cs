/*
 * Holds the signal a HIT test plays, chosen from the signal settings' list, and writes that choice
 * onto a core test signal, but only while active. Setting SignalType, TestSignal or IsActive each
 * runs UpdateTestSignal when the value changes, so the signal is pushed whichever of the three is
 * set last, in any order. The file and CD player members are fixed to hidden and null.
 */
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Config.TestSettings.Common;
using Seldavex.MvvmTools.Collections;
using Modules.BaseModule.ViewModels.Common;
using Modules.BaseModule.ViewModels.RemHit;

using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.HitModule.ViewModels.Common
{
    /// <summary>
    /// The signals a HIT test can play (from its signal settings) and the chosen one, set on the
    /// core's test signal while active. HIT plays generated signals only: no media players.
    /// </summary>
    public class HitSignalsViewModel : PropertyChangeHelper, ISignalsViewModel
    {
        private readonly ISignalSettings m_signalSettings;
        private SignalType m_signalType;
        private ITestSignal m_testSignal;
        private bool m_isActive;

        public HitSignalsViewModel(TestId testId, ISignalSettings signalSettings)
        {
            TestId = testId;
            m_signalSettings = signalSettings;
            // Starts on the default signal if the list holds it or if the list is empty, otherwise
            // on the first listed. For example, signals {A, B} with default C start on A, while an
            // empty list still gives C.
            m_signalType = signalSettings.Signals.Contains(signalSettings.DefaultSignal) || signalSettings.Signals.Count == 0
                ? signalSettings.DefaultSignal
                : signalSettings.Signals[0];
        }

        public TestId TestId { get; }

        public AsyncObservableCollection<SignalType> Signals => m_signalSettings.Signals;

        public SignalType SignalType
        {
            get => m_signalType;
            set
            {
                if (SetProperty(value, ref m_signalType)) UpdateTestSignal();
            }
        }

        public ITestSignal TestSignal
        {
            get => m_testSignal;
            set
            {
                if (SetProperty(value, ref m_testSignal)) UpdateTestSignal();
            }
        }

        public bool IsActive
        {
            get => m_isActive;
            set
            {
                if (SetProperty(value, ref m_isActive)) UpdateTestSignal();
            }
        }

        public bool IsFilePlayerVisible => false;

        public MediaPlayerViewModel FilePlayerViewModel => null;

        public bool IsCdPlayerVisible => false;

        public MediaPlayerViewModel CdPlayerViewModel => null;

        private void UpdateTestSignal()
        {
            // SignalType.None is never written, so choosing None, or turning IsActive off, leaves
            // the last signal set on the core test signal.
            if (m_isActive && m_testSignal != null && m_signalType != SignalType.None) m_testSignal.SignalType = m_signalType;
        }
    }
}
