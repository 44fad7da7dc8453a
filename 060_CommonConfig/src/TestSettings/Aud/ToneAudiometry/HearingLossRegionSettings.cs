/*
 * Keeps the list of hearing loss region sets found as ".hlc" files in the HearingLoss folder under
 * the configured data path, and keeps the selected one. Its constants are also used by
 * HearingLossRegionSetting to build file paths. The selection is excluded from JSON and persisted
 * through SelectedHearingLossRegionsFileName, which maps a stored file name back to a loaded set
 * with fallbacks. Save passes through to every set, and each set writes only its own changes.
 */
using System.Linq;
using System.Windows;
using Common.Config.Attributes;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Newtonsoft.Json;
using System.IO;

namespace Common.Config.TestSettings.Aud.ToneAudiometry
{
    public class HearingLossRegionSettings : Settings
    {
        public const string DataFolder = "HearingLoss";
        public const string DataFileExtension = ".hlc";

        #region Fields

        private HearingLossRegionSetting m_selectedHearingLossSetting;

        private readonly AsyncObservableCollection<HearingLossRegionSetting> m_availableHearingLossSettings = new AsyncObservableCollection<HearingLossRegionSetting>();
        private bool m_showDescriptions = true;
        private double m_fontSize = 20;
        private FontWeight m_fontWeight = FontWeights.SemiBold;

        #endregion Fields

        #region Constructors

        public HearingLossRegionSettings()
        {
            // load available hearing loss settings
            var path = Path.Combine(SuiteProps.Configuration.DataPath, DataFolder);
            // If the folder does not exist, the list stays empty and the selection below ends up
            // null.
            if (Directory.Exists(path))
            {
                foreach (var filename in Directory.GetFiles(path, $"*{DataFileExtension}"))
                {
                    m_availableHearingLossSettings.Add(new HearingLossRegionSetting(filename));
                }
            }

            // The first set whose Name contains the character '5' is preferred, otherwise the
            // first loaded set.
            m_selectedHearingLossSetting = m_availableHearingLossSettings.FirstOrDefault(n => n.Name.Contains('5'))
                                           ?? m_availableHearingLossSettings.FirstOrDefault();
        }

        #endregion Constructors

        #region Properties

        [JsonIgnore]
        public HearingLossRegionSetting SelectedHearingLossRegionSetting
        {
            get => m_selectedHearingLossSetting;
            set => SetProperty(value, ref m_selectedHearingLossSetting);
        }

        [JsonIgnore]
        public IObservableCollection<HearingLossRegionSetting> AvailableHearingLossRegionSettings => m_availableHearingLossSettings;

        public string SelectedHearingLossRegionsFileName
        {
            get => m_selectedHearingLossSetting?.FileName;
            set
            {
                // The fallbacks are tried in order: a matching file name, then a set named
                // "Default", then "English", then the first set. For example, an unknown "X.hlc"
                // with only "English" and "Custom" loaded selects "English", and an empty list
                // selects null.
                var setting = m_availableHearingLossSettings.FirstOrDefault(n => n.FileName == value)
                    ?? m_availableHearingLossSettings.FirstOrDefault(n => n.Name == "Default")
                    ?? m_availableHearingLossSettings.FirstOrDefault(n => n.Name == "English")
                    ?? m_availableHearingLossSettings.FirstOrDefault();
                SelectedHearingLossRegionSetting = setting;
            }
        }

        public bool ShowDescriptions
        {
            get => m_showDescriptions;
            set => SetProperty(value, ref m_showDescriptions);
        }

        public double FontSize
        {
            get => m_fontSize;
            set => SetProperty(value, ref m_fontSize);
        }

        public FontWeight FontWeight
        {
            get => m_fontWeight;
            set => SetProperty(value, ref m_fontWeight);
        }

        #endregion Properties

        #region Methods

        public void Save()
        {
            // Each set decides for itself whether to write, so unchanged sets are not rewritten.
            foreach (var setting in m_availableHearingLossSettings)
            {
                setting.Save();
            }
        }

        #endregion Methods
    }
}
