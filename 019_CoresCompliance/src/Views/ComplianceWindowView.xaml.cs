/*
 * Code-behind for the compliance window, a StyledWindow that closes on Escape and supplies a title
 * bar icon. Both constructors load the XAML and hook PreviewKeyDown. The context overload also
 * sets DataContext first.
 */
using System.Windows.Interop;
using System.Windows.Markup;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Icons;
using Common.Interfaces.Data;
using Common.Interfaces.Setup;
using Common.SybeVel.Controls;
using Common.SuiteTools;
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Services;
using Seldavex.MvvmTools.Interfaces;
using System.Windows;
using System.Windows.Controls;
using Common.Interfaces.Configuration;
using Common.Interfaces.Enums;
using System.Windows.Input;

namespace Cores.Compliance.Views
{
#pragma warning disable CS0108 // Member hides inherited member; missing new keyword

    public partial class ComplianceWindowView : StyledWindow
    {

        public ComplianceWindowView()
        {
            // This call is required by the IDE.
            InitializeComponent();
            // PreviewKeyDown tunnels, so Escape closes the window before any focused child control
            // can handle the key.
            PreviewKeyDown += (s, e) => { HandleEsc(s, e); };
        }

        public ComplianceWindowView(object context)
        {
            DataContext = context;
            InitializeComponent();
            PreviewKeyDown += (s, e) => { HandleEsc(s, e); };
        }

        private void HandleEsc(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        /// <summary>
        /// Falls back to SelviTixLogo when no IConfiguration can be resolved or it provides no
        /// icon.
        /// </summary>
        public UIElement TitleBarIcon =>
                SuiteProps.Resolve<IConfiguration>()?.TitleBarIcon ?? new SelviTixLogo();
    }
#pragma warning restore CS0108 // Member hides inherited member; missing new keyword
}
