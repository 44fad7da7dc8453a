/*
 * Tracks the chosen signal of a REM test and hands it to the test signal supplied by the owner.
 * The chosen SignalType is kept locally and written to the test signal only while IsActive is true
 * and a test signal is set; activation writes it again. Assigning a test signal links the file and
 * CD player view models to its wave and CD players and forwards its IsPlaying changes. The player
 * shown follows the chosen type: the file player for Wave, the CD player for Cd, none otherwise.
 */
using System.ComponentModel;
using System.Windows.Input;
using Common.Config.TestSettings.Common;
using Common.Config.TestSettings.Rem;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Playlists;
using Modules.BaseModule.ViewModels.Common;
using Modules.BaseModule.ViewModels.RemHit;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.RemModule.ViewModels.RemCommon
{
    /// <summary>
    /// The signals a REM test can play (from its signal settings) and the chosen one, set on the
    /// core's test signal; file and CD signals show their media player.
    /// </summary>
    public class RemSignalsViewModel : PropertyChangeHelper, ISignalsViewModel
    {
        private readonly ISignalSettings m_signalSettings;
        private SignalType m_signalType;
        private ITestSignal m_testSignal;
        private bool m_isActive;

        public RemSignalsViewModel(IModuleController moduleController, ISignalSettings signalSettings, IPlaylistManager playlistManager, ICommand setupCommand)
        {
            m_signalSettings = signalSettings;
            SetupCommand = setupCommand;
            // Without REM settings, the players get null speech material settings instead of
            // failing here.
            var speechMaterialSettings = moduleController.SettingsManager.GetSetting<RemSettings>()?.GeneralRemSettings?.SpeechMaterialSettings;
            FilePlayerViewModel = new MediaPlayerViewModel(moduleController.DialogHelper, playlistManager, speechMaterialSettings, PlaylistType.File);
            CdPlayerViewModel = new MediaPlayerViewModel(moduleController.DialogHelper, playlistManager, speechMaterialSettings, PlaylistType.CompactDisc);
            // The default signal is kept when the list holds it or is empty; otherwise the first
            // listed signal is used. For example, with signals Wave and Cd and a default that is
            // in neither, Wave is chosen.
            m_signalType = signalSettings.Signals.Contains(signalSettings.DefaultSignal) || signalSettings.Signals.Count == 0
                ? signalSettings.DefaultSignal
                : signalSettings.Signals[0];
        }

        /// <summary>The signals of the settings to choose from.</summary>
        public IObservableCollection<SignalType> Signals => m_signalSettings.Signals;

        public ICommand SetupCommand { get; }

        public SignalType SignalType
        {
            get => m_signalType;
            set
            {
                // An unchanged value stops here. Otherwise the new type goes to the test signal
                // and player visibility is re-announced.
                if (!SetProperty(value, ref m_signalType)) return;
                UpdateTestSignal();
                OnPropertyChanged(nameof(IsFilePlayerVisible));
                OnPropertyChanged(nameof(IsCdPlayerVisible));
                OnPropertyChanged(nameof(ActiveMediaPlayerViewModel));
            }
        }

        public ITestSignal TestSignal
        {
            get => m_testSignal;
            set
            {
                if (m_testSignal != null) m_testSignal.PropertyChanged -= OnTestSignalPropertyChanged;
                if (!SetProperty(value, ref m_testSignal)) return;
                if (m_testSignal != null) m_testSignal.PropertyChanged += OnTestSignalPropertyChanged;
                // A null test signal leaves both media player view models without a player.
                FilePlayerViewModel.MediaPlayer = m_testSignal?.WavePlayer;
                CdPlayerViewModel.MediaPlayer = m_testSignal?.CdPlayer;
                UpdateTestSignal();
            }
        }

        public bool IsActive
        {
            get => m_isActive;
            set
            {
                if (!SetProperty(value, ref m_isActive)) return;
                if (m_isActive)
                {
                    // Both players are activated and deactivated together with this view model,
                    // whichever one is visible.
                    FilePlayerViewModel.Activate();
                    CdPlayerViewModel.Activate();
                    // The chosen type may have changed while inactive without reaching the test
                    // signal, so it is written again here.
                    UpdateTestSignal();
                }
                else
                {
                    FilePlayerViewModel.Deactivate();
                    CdPlayerViewModel.Deactivate();
                }
            }
        }

        public bool IsFilePlayerVisible => m_signalType == SignalType.Wave;
        public MediaPlayerViewModel FilePlayerViewModel { get; }
        public bool IsCdPlayerVisible => m_signalType == SignalType.Cd;
        public MediaPlayerViewModel CdPlayerViewModel { get; }

        /// <summary>The media player of the chosen signal; null for generated signals.</summary>
        public MediaPlayerViewModel ActiveMediaPlayerViewModel =>
            IsFilePlayerVisible ? FilePlayerViewModel : IsCdPlayerVisible ? CdPlayerViewModel : null;

        /// <summary>True while the test signal or the active media player plays.</summary>
        public bool IsPlaying => (m_testSignal?.IsPlaying ?? false) || (ActiveMediaPlayerViewModel?.IsPlaying ?? false);

        /// <summary>
        /// Does nothing while inactive or without a test signal, so the chosen type is then only
        /// kept locally.
        /// </summary>
        private void UpdateTestSignal()
        {
            if (m_isActive && m_testSignal != null) m_testSignal.SignalType = m_signalType;
        }

        /// <summary>
        /// Only IsPlaying changes of the test signal are forwarded, as the combined IsPlaying
        /// property.
        /// </summary>
        private void OnTestSignalPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(ITestSignal.IsPlaying)) OnPropertyChanged(nameof(IsPlaying));
        }
    }
}
