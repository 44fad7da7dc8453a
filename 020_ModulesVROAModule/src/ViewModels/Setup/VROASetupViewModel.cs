/*
 * Backs the module's setup dialog: it assembles the setup tabs and exposes screen, camera, network
 * and playlist settings to the view. Most properties read and write straight through to the shared
 * VRACommonSettings, so changes take effect on those settings at once. The constructor creates the
 * commands, fills the camera list and then builds the tabs in a set order: a general tab at the
 * front when the module test is shown, a transducer tab at index 1 and a shown-tests tab at the
 * end, with the first tab selected. FilterSetups rebuilds the tabs after the shown-tests choice
 * changes.
 */
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SettingsUi;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Modules.AudBaseModule.ViewModels;
using Modules.BaseModule.ViewModels.Setup;
using Modules.VROAModule.Base;
using Modules.VROAModule.Views.Setup;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows.Forms;

namespace Modules.VROAModule.ViewModels.Setup
{

    public class VROASetupViewModel : BaseSetupViewModel
    {
        /// <summary>
        /// Maps each screen side to its label for the side picker. LeftRight shows both labels
        /// joined with a slash.
        /// </summary>
        public Dictionary<ScreenSide, string> ScreenSides { get; } = new Dictionary<ScreenSide, string>
            {
                { ScreenSide.Undefined, Resources.Unused },
                { ScreenSide.Center, Resources.Center },
                { ScreenSide.Left, Resources.Left },
                { ScreenSide.Right, Resources.Right },
                { ScreenSide.LeftRight, $"{Resources.Left}/{Resources.Right}" },
                { ScreenSide.Any, Resources.Any },
            };

        private static VROAViewModel m_vroaViewModel;
        private readonly VROASettings m_vroaSettings;
        private readonly VRACommonSettings m_vraCommonSettings;

        private readonly IObservableCollection<IPAddressInformation> m_IPAddressInformation = new ObservableCollection<IPAddressInformation>();
        private readonly IObservableCollection<string> m_cameras = new ObservableCollection<string>();
        /// <summary>
        /// Placeholder entry, always first in Cameras, that stands for no monitor camera.
        /// IsValidCameraName rejects it.
        /// </summary>
        private static readonly string m_noCameraName = $"({Resources.None})";

        public VROASetupViewModel(VROAViewModel vroaViewModel) : base(EnumLocalizationConverter.Convert(Common.Interfaces.Enums.ModuleId.VROA, "short"), TestId.VROA)
        {
            m_vroaViewModel = vroaViewModel;
            m_vroaSettings = vroaViewModel.VROASettings;
            m_vraCommonSettings = vroaViewModel.VRACommonSettings;
            ClearScreenCommand = new ManualCommand(ResetScreens);
            IdentifyScreenCommand = new ManualCommand(IdentifyScreens);
            IdentifyIPAddressCommand = new ManualCommand(IdentifyIPAddress);
            PlaylistSetupCommand = new ManualCommand(PlaylistSetup);
            VideoSetupCommand= new ManualCommand(VideoSetup);
            RefreshDevicesCommand = new ManualCommand(RefreshDevices);
            m_vroaSettings.PropertyChanged += OnVROASettingsPropertyChanged;
            m_vraCommonSettings.PropertyChanged += OnVROASettingsPropertyChanged;

            // The camera list is filled before the tabs are built, so the selected camera is
            // already resolved when the views bind.
            LoadCameraList();

            CreateTestSetupTabs();
            // CreateTestSetupTabs puts the general tab at index 0, so this transducer tab comes
            // right after it.
            m_setupTabs.Insert(1, new TransducerSetupTabViewModel(vroaViewModel.AudSettings.GeneralAudSettings.TransducerSettings, vroaViewModel.Audiometer, null, name:Resources.Transducers));

            m_setupTabs.Add(new ShownTestsViewModel(m_vroaSettings.ShownTestSettings, m_vroaViewModel.Tests.Select(test => test.TestId), true));

            // Selection goes through the overridden setter, so IsTraditionalSetup is announced for
            // the first tab as well.
            SelectedSetupTab = m_setupTabs.First();
        }

        public VRAPlaylistManager PlaylistManager => m_vroaViewModel.VraPlaylistManager;

        public object AvailableValueNames { get => null; }

        public VRAScreenSettings ScreenSettings => m_vraCommonSettings.ScreenSettings;

        public override bool IsShown
        {
            // Always reports true, and assignments have no effect.
            get => true;
            set
            {
            }
        }

        /// <summary>
        /// The first screen in Screen.AllScreens.
        /// </summary>
        public static Screen DeafultScreen { get { return Screen.AllScreens[0]; } }

        public bool IsLocalPresentation
        {
            get => m_vraCommonSettings.IsLocalPresentation;
            set
            {
                // An equal value returns early, so no change notification is raised.
                if (value == m_vraCommonSettings.IsLocalPresentation)
                    return;
                m_vraCommonSettings.IsLocalPresentation = value;
                OnPropertyChanged(nameof(IsLocalPresentation));
            }
        }

        /// <summary>
        /// False when no tab is selected, because the null check makes the comparison fail.
        /// </summary>
        public bool IsTraditionalSetup => SelectedSetupTab?.TestId == TestId.TraditionalVRA;

        public override ISetupTab SelectedSetupTab
        {
            get => base.SelectedSetupTab;
            set
            {
                base.SelectedSetupTab = value;
                // IsTraditionalSetup depends on the selected tab, so it has to be announced each
                // time the selection changes.
                OnPropertyChanged(nameof(IsTraditionalSetup));
            }
        }

        public int NumberOfScreens => m_vraCommonSettings.ScreenSettings.Screens.Count;

        public IObservableCollection<IPAddressInformation> IPAddressesInformation => m_IPAddressInformation;

        public IObservableCollection<string> Cameras => m_cameras;

        public string SelectedCamera
        {
            get => m_vraCommonSettings.MonitorCamera;
            set
            {
                if (value == m_vraCommonSettings.MonitorCamera)
                    return;
                m_vraCommonSettings.MonitorCamera = value;
                OnPropertyChanged(nameof(SelectedCamera));
            }
        }

        public VROASettings VROASettings
        {
            get { return m_vroaSettings; }
        }

        public VRACommonSettings VRACommonSettings => m_vraCommonSettings;

        /// <summary>
        /// Read from the COMPUTERNAME environment variable, so it is null when that variable is not
        /// set.
        /// </summary>
        public string ComputerName { get => Environment.GetEnvironmentVariable("COMPUTERNAME"); }

        private void ResetScreens()
        {
            // The screen count is announced again only when Refresh returns true.
            if (ScreenSettings.Refresh())
                OnPropertyChanged(nameof(NumberOfScreens));
            foreach (var info in ScreenSettings.Screens)
            {
                info.ScreenSide = ScreenSide.Undefined;
            }
            // Every screen is cleared first. Holding Ctrl while resetting skips the automatic
            // assignment and leaves all screens unused.
            if (!KeyboardHelper.IsCtrlDown)
                ScreenSettings.AutoAssign();
        }

        private void IdentifyScreens()
        {
            IdentifyScreenHelper.IdentifyScreens();
        }
        private void IdentifyIPAddress()
        {
            // The list is rebuilt from scratch on each run, so interfaces that are gone disappear
            // from it.
            m_IPAddressInformation.Clear();
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Takes the first DNS-eligible IPv4 unicast address of the interface. An interface
                // with only IPv6 addresses yields null and is skipped.
                var podName = networkInterface.GetIPProperties().UnicastAddresses.Where(x => x.IsDnsEligible && x.Address.AddressFamily == AddressFamily.InterNetwork)?.Select(y=>y.Address)?.FirstOrDefault()?.ToString();
                if (podName != null)
                    m_IPAddressInformation.Add(new IPAddressInformation() { Name = networkInterface.Name, IPAddress = podName });
            }

        }

        /// <summary>
        /// One row in the IP address list: the interface name and its IPv4 address as text.
        /// </summary>
        public class IPAddressInformation
        {
            public string Name { get; set; }
            public string IPAddress { get; set; }
        }

        private void VideoSetup()
        {
            SuiteProps.Dialog.ShowDialog(new VRAVideoSetupViewModel(PlaylistManager));
        }
        private void PlaylistSetup()
        {
            SuiteProps.Dialog.ShowDialog(new VRAPlaylistSetupViewModel());
        }

        private void RefreshDevices()
        {
            // LoadCameraList only appends, so the list must be cleared first to avoid duplicate
            // entries.
            m_cameras.Clear();
            LoadCameraList();
        }

        private void LoadCameraList()
        {
            var cameras = WDM.WdmDevice.EnumerateDevices();

            // The placeholder goes in first so that "no camera" can always be chosen, even when no
            // devices are found.
            m_cameras.Add(m_noCameraName);
            foreach (var camera in cameras)
            {
                m_cameras.Add(camera.Name);
            }

            // A stored camera that is not attached now is kept, so the saved choice is not lost.
            SelectedCamera = string.IsNullOrEmpty(VRACommonSettings.MonitorCamera) ? m_noCameraName : Cameras.FirstOrDefault(s => s.Equals(VRACommonSettings.MonitorCamera)) ?? VRACommonSettings.MonitorCamera;
        }

        public static bool IsValidCameraName(string cameraName)
        {
            // Both an empty name and the placeholder count as no camera.
            return !string.IsNullOrEmpty(cameraName) && cameraName != m_noCameraName;
        }

        private void OnVROASettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "PortNumber":
                    break;
            }
        }

        private void CreateTestSetupTabs()
        {
            // The general tab exists only while the module test is listed in TestsToShow.
            if (m_vroaSettings.ShownTestSettings.TestsToShow.Contains(TestId.VROA))
            {
                // This guard lets FilterSetups call the method again without creating a second
                // general tab.
                if (!m_setupTabs.Any(t => t.TestId == TestId.VROA))
                {
                    m_setupTabs.Insert(0,
                        new GenericSetupTabViewModel(SettingsResources.General_Group, "General",
                            new Common.Icons.GlobalSettingsIcon(), new ObservableCollection<ISettings>()
                            {
                                m_vraCommonSettings
                            }, null, true) { TestId = TestId.VROA, ExtraView = new VROASetupView(this)}
                        );
                }
            }
        }

        public void FilterSetups()
        {
            // Tabs with TestId None are always kept. Any other tab stays only while its test is
            // shown, so hiding the module test removes the general tab and showing it again
            // recreates it at index 0.
            SetupTabs.RemoveAll(t => t.TestId != TestId.None && !m_vroaSettings.ShownTestSettings.TestsToShow.Contains(t.TestId));
            CreateTestSetupTabs();
        }

        public ManualCommand ClearScreenCommand { get; }
        public ManualCommand IdentifyScreenCommand { get; }
        public ManualCommand IdentifyIPAddressCommand { get; }
        public ManualCommand PlaylistSetupCommand { get; }
        public ManualCommand VideoSetupCommand { get; }
        public ManualCommand RefreshDevicesCommand { get; }
    }
}
