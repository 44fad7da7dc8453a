/*
 * Splash window that shows the product name, version text, logo and a changing status message.
 * Version and logo are read from the configuration once, in the constructor, and exposed as bound
 * properties; only Message raises change notification. The title comes from the entry assembly's
 * product attribute.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using Common.Icons;
using Common.Interfaces.Configuration;

namespace SelviTix.Studio.Views
{
    /// <summary>
    /// Interaction logic for SplashWindow.xaml
    /// </summary>
    public partial class SplashWindow : Window, INotifyPropertyChanged
    {
        private readonly string m_version;
        private readonly UIElement m_logoIcon;

        public SplashWindow(IConfiguration configuration, ImageSource icon = null)
        {
            m_version = configuration.VersionText;
            m_logoIcon = configuration.LogoIcon;
            Icon = icon; 
            InitializeComponent();
            Title = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute)).OfType<AssemblyProductAttribute>().FirstOrDefault().Product;
        }

        internal void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Turning Topmost on and then off brings the window in front of others without leaving
            // it pinned above them.
            Activate();
            Topmost = true;
            Topmost = false;
        }

        #region DataBound Properties

        public string Version => m_version;
        /// <summary>
        /// With no configured logo, a new SelviTixStudioLogo is created on each read.
        /// </summary>
        public UIElement LogoIcon => m_logoIcon ?? new SelviTixStudioLogo();
        /// <summary>
        /// The background is read by reflection; no logo, no Background property or a null value
        /// all fall back to white.
        /// </summary>
        public Brush LogoBrush => ((Brush)m_logoIcon?.GetType().GetProperty("Background")?.GetValue(m_logoIcon)) ?? Brushes.White;

        private string m_message;
        public string Message
        {
            get { return m_message; }
            set
            {
                // Assigning an equal string raises nothing, so bindings update only on real
                // changes.
                if (value == m_message) return;
                m_message = value;
                OnPropertyChanged();
            }
        }


        #endregion


        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
