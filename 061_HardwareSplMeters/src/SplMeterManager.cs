/*
 * Finds SPL meter plug-ins when it is constructed, by loading each *.sml file next to the
 * application's resource assembly and creating its Hardware.SplMeters.SplMeter type. The loaded
 * meters and a name list headed by a Custom entry are kept for the life of the manager. The
 * current meter is found by matching the selected name in the settings. A change to that name
 * raises PropertyChanged for SplMeter, and the same name list feeds the settings combo box through
 * Values.
 */
namespace Hardware.SplMeters
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using Common.Config.Attributes;
    using Common.Interfaces.Configuration;
    using Common.Interfaces.Hardware;
    using Common.Interfaces.Setup;
    using Common.Localization.Properties;

    public class SplMeterManager : ISplMeterManager, INotifyPropertyChanged, IAvailableValues
    {
        private const string SplMeterDllFileMask = "*.sml";
        
        private readonly SplManagerSettings m_settings;
        
        private readonly IList<ISplMeter> m_splMeters = new List<ISplMeter>();
        
        private readonly List<string> m_splMeterNames = new List<string>();

        private SplMeterViewModel m_splMeterViewModel;

        public SplMeterManager(IConfiguration configuration)
        {       
            var path = Path.GetDirectoryName(Application.ResourceAssembly.Location);
            var splMeterFilenames = Directory.GetFiles(path, SplMeterDllFileMask);
            m_settings = configuration.SettingsManager.GetSetting<SplManagerSettings>();
            m_settings.PropertyChanged += this.OnSettingsPropertyChanged;
            foreach (var splMeterFilename in splMeterFilenames)
            {
                try
                {
                    // If a file lacks that type, GetType returns null and CreateInstance throws,
                    // so the empty catch skips that file along with any other load failure. A type
                    // that does not implement ISplMeter gives null and is skipped too.
                    var splMeter =
                        Activator.CreateInstance(
                            Assembly.LoadFile(splMeterFilename).GetType("Hardware.SplMeters.SplMeter")) as ISplMeter;
                    if (splMeter != null)
                    {
                        m_splMeters.Add(splMeter);
                    }
                }
                catch
                {
                    // Ignored, intended.
                }
            }

            m_splMeterNames = m_splMeters.Select(x => x.Name).ToList();
            // Custom sits at index 0, so this list has one more entry than m_splMeters and its
            // indexes are offset by one.
            m_splMeterNames.Insert(0, Resources.Custom);
        }

        /// <summary>
        /// Built once, on first access. The delegate lets the view model read the current selection
        /// each time rather than a snapshot.
        /// </summary>
        public ISplMeterViewModel SplMeterViewModel => m_splMeterViewModel ??= new SplMeterViewModel(m_settings, m_splMeters, () => SplMeter);

        public ISettings Settings
        {
            get
            {
                return m_settings;
            }
        }

        private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(m_settings.SelectedSplMeterName))
            {
                this.OnPropertyChanged(nameof(this.SplMeter));
            }
        }

        public IList<string> SplMeters
        {
            get
            {
                return m_splMeterNames;
            }
        }

        public ISplMeter SplMeter
        {
            get
            {
                // Returns null when the name is Custom or matches no meter. If two meters share a
                // name, the first one loaded wins.
                return m_splMeters.FirstOrDefault(x => x.Name == m_settings.SelectedSplMeterName);
            }
        }

        public void OnSettingsUpdated()
        {
            foreach (var i in m_splMeters)
            {
                // Assigning each meter's Settings to itself runs its setter again.
                i.Settings = i.Settings;
            }
        }

        public List<object> Values
        {
            get { return m_splMeterNames.Cast<object>().ToList(); }
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }

    class SplMetersAvailable
    {
        public SplMetersAvailable()
        {
        }
    }
}
