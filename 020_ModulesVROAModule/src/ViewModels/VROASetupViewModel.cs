/*
 * Backs the VROA setup screen by editing the VRACommonSettings and VROASettings objects taken from
 * the parent view model. It builds two setup tabs, each with its own VROASetupView bound to this
 * instance. The constructor creates the commands, fills the camera and screen lists and prepares
 * one reusable video-setup dialog model before adding the tabs. Most public properties forward to
 * VRACommonSettings, skip equal values and then raise their own change event; the left, right and
 * center setters also keep those three slots from sharing a screen.
 */
using Common.Config;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.Modules.Implementation;
using Modules.VROAModule.Base;
using Modules.VROAModule.Views.Setup;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Common.SettingsUi;
using Common.Icons;
using Common.SuiteTools;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Threading;
using Seldavex.MvvmTools.Converters;
using WDM;

namespace Modules.VROAModule.ViewModels
{
    public class VROASetupViewModel : BaseSetupViewModel
    {
        private IObservableCollection<ScreenInformation> m_screensInformation;
        private readonly IObservableCollection<IPAddressInformation> m_IPAddressInformation = new ObservableCollection<IPAddressInformation>();
        /// <summary>
        /// Label for the no-camera entry; when no camera is chosen, this bracketed localized text
        /// is also the value stored in MonitorCamera.
        /// </summary>
        private readonly string m_noneName = $"({ Resources.None })";
        private readonly IObservableCollection<string> m_cameras = new ObservableCollection<string>();
        VRACommonSettings m_vraCommonSettings;
        VROASettings m_vroaSettings;
        /// <summary>
        /// Created once in the constructor and reused by every VideoSetup call, so edits made in
        /// the dialog stay on this object between openings.
        /// </summary>
        VRAVideoSetupViewModel videoSetupViewModel;

        /// <summary>
        /// Pairs a 1-based position in Screen.AllScreens with the Screen itself; the Id matches the
        /// number IdentifyScreens shows on that monitor.
        /// </summary>
        public class ScreenInformation
        {
            public int Id { get; set; }
            public Screen ScreenInfo { get; set; }
        }

        public class IPAddressInformation
        {
            public string Name { get; set; }
            public string IPAddress { get; set; }
        }

        /// <summary>
        /// The base receives VROASettings, while VRACommonSettings is only held here; both come
        /// from the parent, so this view model edits the parent's own objects.
        /// </summary>
        public VROASetupViewModel(VROAViewModel vroaViewModel, ObservableCollection<RewardVideoDTO> videoDetails, List<Uri> allVideoPaths) : base(vroaViewModel.VROASettings, TestId.VRA)
        {
            m_vroaSettings = vroaViewModel.VROASettings;
            m_vraCommonSettings = vroaViewModel.VRACommonSettings;
            ClearScreenCommand = new ManualCommand(ResetScreens);
            IdentifyScreenCommand = new ManualCommand(IdentifyScreens);
            IdentifyIPAddressCommand = new ManualCommand(IdentifyIPAddress);
            VideoSetupCommand = new ManualCommand(VideoSetup);
            RefreshDevicesCommand = new ManualCommand(RefreshDevices);
            m_vroaSettings.PropertyChanged += OnVROASettingsPropertyChanged;
            m_vraCommonSettings.PropertyChanged += OnVROASettingsPropertyChanged;
            // Cameras and screens are loaded before the tabs are built, so the lists are already
            // filled when the VROASetupView instances are created.
            LoadCameraList();
            LoadScreens();

            videoSetupViewModel = new VRAVideoSetupViewModel(videoDetails)
            {
                AllVideoPaths = allVideoPaths,
                ModuleController = vroaViewModel.ModuleController
            };

            // Any tabs the base already put in m_setupTabs are dropped. The General tab shows only
            // the common settings, the VROA tab shows common and VROA settings together, and the
            // first tab is selected.
            m_setupTabs.Clear();
            m_setupTabs.Add(new GenericSetupTabViewModel(SettingsResources.General_Group, "General", new GlobalSettingsIcon(), new ObservableCollection<ISettings>() { m_vraCommonSettings }) { ExtraView = new VROASetupView(this) });
            m_setupTabs.Add(new GenericSetupTabViewModel(EnumLocalizationConverter.Convert(TestId.VROA, "short"), null, new SettingsIcon(), new ObservableCollection<ISettings> { m_vraCommonSettings, m_vroaSettings }) { ExtraView = new VROASetupView(this) });
            SelectedSetupTab = m_setupTabs.First();
        }

        public ManualCommand ClearScreenCommand { get; private set; }
        public ManualCommand IdentifyScreenCommand { get; private set; }
        public ManualCommand IdentifyIPAddressCommand { get; private set; }
        public ManualCommand VideoSetupCommand { get; private set; }
        public ManualCommand RefreshDevicesCommand { get; private set; }

        public object AvailableValueNames => null;

        /// <summary>
        /// A new list of 1, 2 and 3 is built on each read.
        /// </summary>
        public IList<object> AvailableNumberOfPresentationScreens => new List<object>() { 1, 2, 3 };

        public static Screen DeafultScreen => Screen.AllScreens[0];

        public Screen PrimaryScreen
        {
            get => m_vraCommonSettings.PrimaryScreen;
            set
            {
                // Equal values return early, so the settings object is not rewritten and no
                // duplicate event fires; the forwarding properties below use the same check.
                if (value == m_vraCommonSettings.PrimaryScreen)
                {
                    return;
                }

                m_vraCommonSettings.PrimaryScreen = value;
                OnPropertyChanged(nameof(PrimaryScreen));
            }
        }

        public bool PrimaryScreenBlackout
        {
            get => m_vraCommonSettings.PrimaryScreenBlackout;
            set
            {
                if (value == m_vraCommonSettings.PrimaryScreenBlackout)
                {
                    return;
                }

                m_vraCommonSettings.PrimaryScreenBlackout = value;
                OnPropertyChanged(nameof(PrimaryScreenBlackout));
            }
        }

		public bool ForceSoftwareRendering
		{
			get => m_vraCommonSettings.ForceSoftwareRendering;
			set
			{
				if (value == m_vraCommonSettings.ForceSoftwareRendering)
				{
					return;
				}

				m_vraCommonSettings.ForceSoftwareRendering = value;
				OnPropertyChanged(nameof(ForceSoftwareRendering));
			}
		}

		public bool IsLocalPresentation
        {
            get => m_vraCommonSettings.IsLocalPresentation;
            set
            {
                if (value == m_vraCommonSettings.IsLocalPresentation)
                {
                    return;
                }

                m_vraCommonSettings.IsLocalPresentation = value;
                OnPropertyChanged(nameof(IsLocalPresentation));
            }
        }

        public int NumberOfPresentationScreens
        {
            get => m_vraCommonSettings.NumberOfPresentationScreens;
            set
            {
                if (value == m_vraCommonSettings.NumberOfPresentationScreens)
                {
                    return;
                }

                m_vraCommonSettings.NumberOfPresentationScreens = value;
                OnPropertyChanged(nameof(NumberOfPresentationScreens));
            }
        }

        public IObservableCollection<ScreenInformation> ScreensInformation => m_screensInformation;

        public IObservableCollection<IPAddressInformation> IPAddressesInformation => m_IPAddressInformation;

        public IObservableCollection<string> Cameras => m_cameras;

        /// <summary>
        /// Reads and writes MonitorCamera directly, so the settings keep exactly the string chosen
        /// from Cameras, including the None label.
        /// </summary>
        public string SelectedCamera
        {
            get => m_vraCommonSettings.MonitorCamera;
            set
            {
                if (value == m_vraCommonSettings.MonitorCamera)
                {
                    return;
                }

                m_vraCommonSettings.MonitorCamera = value;
                OnPropertyChanged(nameof(SelectedCamera));
            }
        }

        /// <summary>
        /// Left, right and center must name different screens, so after storing the new value, a
        /// slot already holding the same Screen is set to null. Example: with Left=A and Right=B,
        /// setting Right to A makes Right A; the match with Left then sets Left to null, and Left's
        /// own setter finds nothing else to clear.
        /// </summary>
        public Screen LeftScreen
        {
            get => m_vraCommonSettings.LeftScreen;
            set
            {
                if (value == m_vraCommonSettings.LeftScreen)
                {
                    return;
                }

                m_vraCommonSettings.LeftScreen = value;
                // Only one other slot is cleared, because keeping the slots distinct means at most
                // one can match; a null value matches another empty slot, whose setter then
                // returns early.
                if (value == RightScreen)
                {
                    RightScreen = null;
                }
                else if (value == CenterScreen)
                {
                    CenterScreen = null;
                }
                OnPropertyChanged(nameof(LeftScreen));
            }
        }

        /// <summary>
        /// Same exclusive-slot rule as LeftScreen, checking left first, then center.
        /// </summary>
        public Screen RightScreen
        {
            get => m_vraCommonSettings.RightScreen;
            set
            {
                if (value == m_vraCommonSettings.RightScreen)
                {
                    return;
                }

                m_vraCommonSettings.RightScreen = value;
                if (value == LeftScreen)
                {
                    LeftScreen = null;
                }
                else if (value == CenterScreen)
                {
                    CenterScreen = null;
                }
                OnPropertyChanged(nameof(RightScreen));
            }
        }

        /// <summary>
        /// Same exclusive-slot rule as LeftScreen, checking left first, then right.
        /// </summary>
        public Screen CenterScreen
        {
            get => m_vraCommonSettings.CenterScreen;
            set
            {
                if (value == m_vraCommonSettings.CenterScreen)
                {
                    return;
                }

                m_vraCommonSettings.CenterScreen = value;
                if (value == LeftScreen)
                {
                    LeftScreen = null;
                }
                else if (value == RightScreen)
                {
                    RightScreen = null;
                }
                OnPropertyChanged(nameof(CenterScreen));
            }
        }

        public VROASettings VROASettings => m_vroaSettings;

        public VRACommonSettings VRACommonSettings => m_vraCommonSettings;

        /// <summary>
        /// Read from the COMPUTERNAME environment variable on each access; it is null if the
        /// variable is not set.
        /// </summary>
        public string ComputerName => Environment.GetEnvironmentVariable("COMPUTERNAME");

        /// <summary>
        /// Builds a fresh collection instead of clearing the old one. The property has no setter,
        /// so the explicit notification is what lets bindings see the new list. Ids run from 1 in
        /// Screen.AllScreens order, e.g. three monitors give 1, 2, 3.
        /// </summary>
        private void LoadScreens()
        {
            m_screensInformation = new ObservableCollection<ScreenInformation>();
            for (int i = 0; i < Screen.AllScreens.Length; i++)
            {
                m_screensInformation.Add(new ScreenInformation 
                { 
                    Id = i + 1,
                    ScreenInfo = Screen.AllScreens[i]
                });
            }
            OnPropertyChanged(nameof(ScreensInformation));
        }

        /// <summary>
        /// The four slots are cleared through the view-model properties so each raises its change
        /// event, and the list is then rebuilt from Screen.AllScreens.
        /// </summary>
        private void ResetScreens()
        {
            PrimaryScreen = null;
            LeftScreen = null;
            RightScreen = null;
            CenterScreen = null;
            LoadScreens();
        }

        /// <summary>
        /// Shows a borderless, topmost label window on each monitor. viewCount follows the same
        /// order as LoadScreens, so the number shown matches ScreenInformation.Id.
        /// </summary>
        private void IdentifyScreens()
        {                          
            int viewCount = 1;
            foreach (var screen in Screen.AllScreens)
            {
                TextBlock screenInfoText = new TextBlock
                {
                    Text = string.Format("{0} {1}", Resources.Screen, viewCount),
                    Foreground = new SolidColorBrush(Colors.White),
                    Background = new SolidColorBrush(Colors.Black),
                    FontWeight = FontWeights.Bold,
                    FontSize = 26,
                    Padding = new Thickness(40),
                };
                viewCount++;

                // Each window is placed 40% into its working area. Left adds width/2.5 to the left
                // edge, e.g. Left 1920 and Right 3840 give 1920 + 768 = 2688. Top divides Top +
                // Bottom by 2.5, e.g. 0 and 1040 give 416.
                Window window = new Window
                {
                    WindowStyle = WindowStyle.None,
                    Width = screen.WorkingArea.Width / 7,
                    Height = screen.WorkingArea.Height / 7,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    Topmost = true,
                    ResizeMode = ResizeMode.NoResize,
                    Left = screen.WorkingArea.Left + (screen.WorkingArea.Right - screen.WorkingArea.Left) / 2.5,
                    Top = (screen.WorkingArea.Top + screen.WorkingArea.Bottom) / 2.5,
                    Content = screenInfoText,
                    Background = new SolidColorBrush(Colors.Black)
                };
                window.Show();

                // Timer and window are declared inside the loop, so each Tick closes only its own
                // window and stops its own timer after three seconds. Subscribing after Start
                // still works because ticks run on this dispatcher, which is busy until the method
                // returns.
                DispatcherTimer timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromSeconds(3);
                timer.Start();
                timer.Tick += (o, args) =>
                {
                    timer.Stop();
                    window.Close();
                };
            }
        }

        /// <summary>
        /// Rebuilds the list from scratch. Each network interface shows its first DNS-eligible
        /// unicast address as text, and interfaces without one are skipped.
        /// </summary>
        private void IdentifyIPAddress()
        {
            m_IPAddressInformation.Clear();
            foreach (var ni in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                var ipAddr = ni.GetIPProperties().UnicastAddresses.Where(x => x.IsDnsEligible).Select(y => y.Address)?.FirstOrDefault()?.ToString();
                if (ipAddr == null)
                    continue;
                m_IPAddressInformation.Add(new IPAddressInformation { Name = ni.Name, IPAddress = ipAddr });
            }
        }

        /// <summary>
        /// Title and icon are set before every opening; the dialog model itself is the one built in
        /// the constructor.
        /// </summary>
        private void VideoSetup()
        {
            videoSetupViewModel.Title = Resources.VRARewardVideoSetup;
            videoSetupViewModel.Icon = new VoVideoIcon();
            SuiteProps.Dialog.ShowDialog(videoSetupViewModel);
        }

        private void RefreshDevices()
        {
            // LoadCameraList only appends, so the list is cleared first; without this, the None
            // entry and every device would appear twice.
            m_cameras.Clear();
            LoadCameraList();
        }

        /// <summary>
        /// The None entry always goes first, then each enumerated device by name; afterwards
        /// SelectedCamera is set again from the saved MonitorCamera.
        /// </summary>
        private void LoadCameraList()
        {
            var deviceList = WdmDevice.EnumerateDevices();
            // An empty or null saved camera becomes the None label, and the SelectedCamera setter
            // then writes that label back into MonitorCamera.
            m_cameras.Add(m_noneName);

            foreach (WdmDevice.WdmDeviceEnum device in deviceList)
            {
                m_cameras.Add(device.Name);
            }            

            // If the stored camera is not currently enumerated, the stored name is kept, so the
            // saved choice is preserved.
            SelectedCamera = string.IsNullOrEmpty(VRACommonSettings.MonitorCamera) ? m_noneName : 
                m_cameras.FirstOrDefault(s => s.Equals(VRACommonSettings.MonitorCamera)) ?? VRACommonSettings.MonitorCamera;
        }

        private void OnVROASettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
        }
    }
}
