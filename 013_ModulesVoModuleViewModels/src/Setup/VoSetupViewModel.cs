/*
 * Backs the general video-otoscopy setup page: it lists licensed cameras for the main and
 * secondary choice and writes each choice's name and id into the VoSettings passed in. The
 * constructor fills the camera list with a "(None)" placeholder first, restores both choices from
 * the settings, builds the video-quality setting and adds a DrumBeat settings tab. Refresh, bound
 * to RefreshCommand, enumerates the devices again, syncs the bound list in place and reselects the
 * cameras by id. Flags that depend on the access level are raised again when that level changes.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Config.TestSettings.Vo;
using Common.Icons;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.SettingsUi;
using Common.SettingsUi.ViewModels;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Modules.VoModule.Views.Setup;
using Tools;
using WDM;

namespace Modules.VoModule.ViewModels.Setup
{
    public class VoSetupViewModel : BaseSetupViewModel
    {
        /// <summary>
        /// Bound camera list; index 0 is NoneCamera, which Refresh skips when deciding what to
        /// remove.
        /// </summary>
        private readonly ObservableCollection<WdmDevice.WdmDeviceEnum> m_cameras = new ObservableCollection<WdmDevice.WdmDeviceEnum>();
        /// <summary>
        /// A single shared placeholder instance; both setters compare against it by reference to
        /// decide whether to clear the stored device.
        /// </summary>
        private static readonly WdmDevice.WdmDeviceEnum NoneCamera = new WdmDevice.WdmDeviceEnum(NoneCameraName, string.Empty);
        private WdmDevice.WdmDeviceEnum m_camera1, m_camera2;
        public static string NoneCameraName => $"({Resources.None})";

        private readonly VoSettings m_settings;
        private readonly IntSettingViewModel m_videoQualitySetting;
        private readonly GenericSetupTabViewModel m_drumbeatSetupViewModel;

        public VoSetupViewModel(VoSettings settings)
            : base("General", MakeHelpTopic("VideoOtoscopy"))
        {
            m_settings = settings;
            RefreshCommand = new ManualCommand(Refresh);

            //create a cache of cameras for choosing
            var cameras = EnumerateCameras();
            m_cameras.Add(NoneCamera);
            foreach (var cam in cameras)
            {
                m_cameras.Add(cam);
            }

            // Select the cameras stored in the settings
            m_camera1 = IsValidDevice(m_settings.MainSetting) ? m_cameras.FirstOrDefault(c => c.Equals(m_settings.MainSetting.Name, m_settings.MainSetting.Id)) : NoneCamera;
            m_camera2 = IsValidDevice(m_settings.SecondarySetting) ? m_cameras.FirstOrDefault(c => c.Equals(m_settings.SecondarySetting.Name, m_settings.SecondarySetting.Id)) : NoneCamera;

            // Binds to the VideoQuality property of the given settings through reflection.
            m_videoQualitySetting = new IntSettingViewModel(typeof(VoSettings).GetProperty(nameof(VoSettings.VideoQuality)), settings);

            // This tab edits DrumBeatSettings on the same settings object; its view is exposed
            // through DrumBeatView.
            m_drumbeatSetupViewModel = new GenericSetupTabViewModel("DrumBeat", null, new SettingsIcon(), m_settings.DrumBeatSettings);
            m_setupTabs.Add(m_drumbeatSetupViewModel);

            m_viewType = typeof(VoSetupView);
        }

        private bool IsValidDevice(VoDeviceSetting device)
        {
            return VoTestViewModel.IsValidDevice(device.Name, device.Id, VoSettings.LicensedDevices);
        }

        private List<WdmDevice.WdmDeviceEnum> EnumerateCameras()
        {
            List<WdmDevice.WdmDeviceEnum> devices = WdmDevice.EnumerateDevices();
            for (int i = 0; i < devices.Count; i++)
            {
                if (!VoTestViewModel.IsValidDevice(devices[i].Name, devices[i].Id, VoSettings.LicensedDevices))
                {
                    // The decrement keeps the index on the item that shifted into place. For
                    // [A,B,C] with B invalid: B is removed at i=1, i returns to 1 after the loop
                    // step, and C is checked next.
                    devices.RemoveAt(i--);
                }
            }

            return devices;
        }

        public void Refresh()
        {
            // Enumerate the current list of cameras, then sync our list here with it
            var curr = EnumerateCameras();
            // newCams starts as every listed camera. Each one still present is taken out, so what
            // remains is the set that disappeared. E.g. list [None,A,B] and current [B,C]: C is
            // appended and A removed, giving [None,B,C].
            var newCams = m_cameras.Skip(1).ToList(); // Skip 1 because "None" is always the first item
            var oldCam1 = MainCamera;
            var oldCam2 = SecondCamera;
            foreach (var cam in curr)
            {
                if (m_cameras.Any(c => c.Equals(cam)))
                    newCams.Remove(cam);
                else
                    m_cameras.Add(cam);
            }
            foreach (var cam in newCams)
            {
                m_cameras.Remove(cam);
            }

            // Insure our camera selections are still valid
            MainCamera = m_cameras.FirstOrDefault(c => DeviceChangeWatcher.MatchDevices(oldCam1?.Id, c.Id)) ?? m_cameras.FirstOrDefault();
            SecondCamera = m_cameras.FirstOrDefault(c => DeviceChangeWatcher.MatchDevices(oldCam2?.Id, c.Id)) ?? m_cameras.FirstOrDefault();
        }

        public WdmDevice.WdmDeviceEnum MainCamera
        {
            get => m_camera1;
            set
            {
                // A reference comparison: assigning the same instance changes nothing and raises
                // no notification.
                if (value == m_camera1)
                    return;

                m_camera1 = value;

                //Set the module settings clone instance (which always be serialized when applying the changes)
                if (m_camera1 != null && m_camera1 != NoneCamera)
                {
                    m_settings.MainSetting.Name = m_camera1.Name;
                    m_settings.MainSetting.Id = m_camera1.Id;
                }
                else
                {
                    m_settings.MainSetting.Name = null;
                    m_settings.MainSetting.Id = null;
                }

                OnPropertyChanged();
            }
        }

        public WdmDevice.WdmDeviceEnum SecondCamera
        {
            get => m_camera2;
            set
            {
                if (value == m_camera2)
                    return;

                m_camera2 = value;

                //Set the module settings clone instance (which always be serialized when applying the changes)
                if (m_camera2 != null && m_camera2 != NoneCamera)
                {
                    m_settings.SecondarySetting.Name = m_camera2.Name;
                    m_settings.SecondarySetting.Id = m_camera2.Id;
                }
                else
                {
                    m_settings.SecondarySetting.Name = null;
                    m_settings.SecondarySetting.Id = null;
                }

                OnPropertyChanged();
            }
        }

        public IObservableCollection<WdmDevice.WdmDeviceEnum> Cameras => m_cameras;

        public VoSettings VoSettings => m_settings;

        /// <summary>
        /// The main camera if one is set, otherwise the secondary one.
        /// </summary>
        public WdmDevice.WdmDeviceEnum Camera => m_camera1 ?? m_camera2;

        /// <summary>
        /// Both flags read the global AccessManager and have no change notification of their own,
        /// so they are raised here.
        /// </summary>
        public override void OnAccessLevelChanged(AccessLevel accessLevel)
        {
            OnPropertyChanged(nameof(IsSupervisor));
            OnPropertyChanged(nameof(ShowEncoderSettings));
        }

        public bool IsSupervisor => AccessManager.CurrentAccessLevel.CanSupervise();

        /// <summary>
        /// Relies on the enum order: Developer and every level above it show the encoder settings.
        /// </summary>
        public bool ShowEncoderSettings => AccessManager.CurrentAccessLevel >= AccessLevel.Developer;

        public IntSettingViewModel VideoQualitySetting => m_videoQualitySetting;

        public System.Windows.UIElement DrumBeatView => m_drumbeatSetupViewModel.View;

        public ManualCommand RefreshCommand { get; }
    }
}
