/*
 * Lets the user enter a license code for one hardware device and shows that device's serial, user
 * code and feature text. The license, product and feature interfaces are looked up on the device
 * at every access, so they follow the current device and are null when it has no device or the
 * device lacks that interface. After a successful apply, the entered code is cleared and the
 * serial, user code and license text are refreshed for the view.
 */
using System.Threading;
using System.Windows;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Hardware;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Controls;

namespace SelviTix.Studio.ViewModels.Setup
{
    internal class SingleLicenseSetupViewModel : BaseViewModel
    {
        #region

        private readonly IHardware m_hardware;
        private string m_userCode;
        private string m_licenseCode;
        
        #endregion

        #region Constructor

        public SingleLicenseSetupViewModel(IHardware hardware)
        {
            m_hardware = hardware;
            // Falls back to an empty string when the device offers no license interface.
            m_userCode = ProductLicense?.UserCode ?? string.Empty;
            ApplyCommand = new ManualCommand(Apply);
            CopyCommand = new ManualCommand(CopyToClipboard);
        }
        #endregion

        #region Properties

        public IProductInfo ProductInfo => m_hardware.Device?.GetInterface<IProductInfo>();

        private IProductLicense ProductLicense => m_hardware.Device?.GetInterface<IProductLicense>();

        private IFeatureControl FeatureControl => m_hardware.Device?.GetInterface<IFeatureControl>();

        #endregion

        #region Functions

        private void Apply()
        {
            SuiteProps.StartWaitCursor();
            // A missing license interface and a rejected code both produce the same warning.
            if (ProductLicense == null || !ProductLicense.SetLicense(m_licenseCode))
            {
                SuiteProps.WarningMessageBox(Resources.CannotSetLicense);
            }
            else
            {
                SuiteProps.InfoMessageBox(Resources.LicenseSetSuccessfully);
                LicenseCode = string.Empty;
                OnPropertyChanged(nameof(Serial));
                UserCode = ProductLicense?.UserCode ?? string.Empty;
                OnPropertyChanged(nameof(LicenseText));
            }
        }
        
        private void CopyToClipboard()
        {
            // The clipboard can be busy in another process, so the text is set ten times in all,
            // whether or not an earlier attempt succeeded. Each failed attempt is followed by a
            // 100 ms pause, which adds up to about one second at most.
            for (var i = 0; i < 10; i++)
            {
                try
                {
                    Clipboard.SetText(m_userCode);
                }
                catch
                {
                    Thread.Sleep(100);
                }
            }
        }
        
        #endregion

        public string UserCode
        {
            get => m_userCode;
            private set => SetProperty(value, ref m_userCode);
        }

        public string LicenseCode
        {
            get => m_licenseCode;
            set => SetProperty(value, ref m_licenseCode);
        }

        public string Serial => m_hardware.Device.LongSerial;

        public IHardware Hardware => m_hardware;

        public string LicenseText => FeatureControl?.Text;

        public ManualCommand ApplyCommand { get; }
        
        public ManualCommand CopyCommand { get; }
    }
}
