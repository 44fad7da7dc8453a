/*
 * Drives the module's screen. The constructor registers the Aud core, reads the general and
 * simulator settings, and adds three tests, with the first one selected. On Activate it asks the
 * module for hardware; assigning it resets output equalization for both ears, activates playback
 * and connects the file player, plus the CD player when a drive exists. Deactivate stops playback
 * and clears the stored hardware without going through the setter, so the next Activate sets
 * everything up again. Plot-layout commands are handled here only while setup is hidden.
 */
using System;
using System.Collections.Generic;


using Common.Config.Suite;
using Common.Config.TestSettings;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Common;
using Common.Config.TestSettings.Simulators;

using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Playlists;
using Common.Interfaces.Setup;
using Common.Playlists;

using Common.SuiteTools;

using Cores.Core.Aud;

using Modules.BaseModule;
using Modules.BaseModule.ViewModels;
using Modules.BaseModule.ViewModels.Aud;
using Modules.BaseModule.ViewModels.Common;
using Modules.BaseModule.ViewModels.Setup;

using Modules.HlsMhaModule.ViewModels.Hls;
using Modules.HlsMhaModule.ViewModels.Mha;

namespace Modules.HlsMhaModule.ViewModels
{
    public class HlsMhaViewModel : BaseModuleViewModel
    {
        private IHardware m_hardware;
        private readonly GeneralSettings m_generalSettings;
        private readonly SimSettings m_simSettings;
        private AudSettings? m_audSettings;
        private PlaylistManager m_playlistManager;
        private MediaPlayerViewModel m_filePlayerViewModel;
        private MediaPlayerViewModel m_cdPlayerViewModel;

        public HlsMhaViewModel(Module module) : base(module)
        {
            // This runs on every construction, and the module builds a new view model after each
            // Deactivate.
            AudCore.Register();

            m_generalSettings = m_moduleController.SettingsManager.GetSetting<GeneralSettings>();
            m_simSettings = m_moduleController.SettingsManager.GetSetting<SimSettings>();


            Tests.Add(new SimpleAudTestViewModel(m_moduleController));
            Tests.Add(new HlsTestViewModel(m_moduleController, this));
            Tests.Add(new MhaTestViewModel(m_moduleController, this));

            ShownTestSettings = null;
            // The order of the Add calls above decides the initial test: the simple Aud test.
            SelectedTest = Tests[0];
        }

        public override IHardware Hardware
        {
            get => m_hardware;
            protected set
            {
                // Assigning the same instance does nothing: there is no re-activation and no
                // change notification.
                if (value == m_hardware)
                {
                    return;
                }

                m_hardware = value;

                if (m_hardware != null)
                {
                    // Hardware from the module's TryGetHardware always exposes this interface,
                    // because that method rejects devices without it.
                    IPlaybackControl playbackControl = m_hardware.Device.GetInterface<IPlaybackControl>();
                    playbackControl.SetOutputEqualization(null, Earside.Both);
                    playbackControl.Activate();

                    // configure media players.
                    FilePlayerViewModel.MediaPlayer = playbackControl.WavePlayer;
                    // The CD player is connected only if the playback control has one and
                    // CdPlayerViewModel is non-null, which requires IsCdRomAvailable.
                    if (playbackControl?.CdPlayer != null)
                    {
                        playbackControl.CdPlayer.Path = m_moduleController.SettingsManager.GetSetting<HardwareSettings>().CdDriveName;
                        MediaPlayerViewModel cdPlayerViewModel = CdPlayerViewModel;
                        if (cdPlayerViewModel != null)
                        {
                            cdPlayerViewModel.MediaPlayer = playbackControl.CdPlayer;
                        }
                    }
                }

                // Raised only on a real change, including a change to null.
                this.OnPropertyChanged();
            }
        }

        public bool IsCdRomAvailable => m_moduleController.HardwareManager.IsCdRomAvailable;

        /// <summary>
        /// Created on first use and shared with the file player view model.
        /// </summary>
        public PlaylistManager PlaylistManager => m_playlistManager ??= new PlaylistManager("MhaHls");


        /// <summary>
        /// This is created at most once; later reads return the same instance.
        /// </summary>
        public MediaPlayerViewModel FilePlayerViewModel => m_filePlayerViewModel ??= new MediaPlayerViewModel(m_moduleController.DialogHelper,
                                                                                                              PlaylistManager,
                                                                                                              m_simSettings.SpeechMaterialSettings,
                                                                                                      PlaylistType.SpeechFile);

        /// <summary>
        /// Returns null whenever no CD-ROM is available. Once one is available, the cached instance
        /// is reused.
        /// </summary>
        public MediaPlayerViewModel CdPlayerViewModel => IsCdRomAvailable ? m_cdPlayerViewModel ??= new MediaPlayerViewModel(PlaylistType.SpeechFile) : null;

        public override void Activate()
        {
            IHardware hardware = m_module.TryGetHardware();
            if (hardware != null)
            {
                // A failure during hardware setup is logged and swallowed, so base activation
                // still runs. The module then comes up without working playback.
                try
                {
                    Hardware = hardware;
                }
                catch (Exception e)
                {
                    ErrorLogger.Log("HlsMha", e);
                }
            }

            base.Activate();
        }

        public override void Deactivate()
        {
            // Deactivates playback and clears m_hardware, so the hardware is applied again when
            // the module is next activated.
            m_hardware?.Device.GetInterface<IPlaybackControl>().Deactivate();
            m_hardware = null;
            base.Deactivate();
        }

        /// <summary>
        /// Fetched from the settings manager on first use, then cached.
        /// </summary>
        private AudSettings AudSettings => m_audSettings ??= m_moduleController.SettingsManager.GetSetting<AudSettings>();

        protected override bool CommandExecuter(Commands commands)
        {
            // While setup is shown, the plot commands fall through to the base class like any
            // other command. Returning true reports the command as handled.
            if (!IsShowingSetup)
            {
                switch (commands)
                {
                    case Commands.UseSinglePlot:
                        AudSettings.AudiometryViewSettings.UseDualPlot = false;
                        return true;
                    case Commands.UseDualPlot:
                        AudSettings.AudiometryViewSettings.UseDualPlot = true;
                        return true;
                    case Commands.ToggleSingleDualPlot:
                        // For example, true becomes false, so a dual plot switches to a single
                        // plot.
                        AudSettings.AudiometryViewSettings.UseDualPlot = !AudSettings.AudiometryViewSettings.UseDualPlot;
                        return true;
                }
            }
            return base.CommandExecuter(commands);
        }

        protected override ISetup GenerateGeneralSetup()
        {
            // The simulator settings are the only settings list passed to the general setup.
            return new GeneralModuleSetup(ShownTestSettings, new List<ISettings> { m_simSettings }, this, null);
        }
    }
}
