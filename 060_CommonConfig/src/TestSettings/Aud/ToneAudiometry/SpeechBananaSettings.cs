/*
 * Gathers the speech banana configurations found on disk and tracks which one is selected, along
 * with the colors, sizes and font weight used to draw it. The constructor loads every .sbc file in
 * the SpeechBanana folder under the configuration data path. It then picks a default, first
 * looking for a file whose language matches the current culture. JSON stores the selection only by
 * file name, and SelectedSpeechBananaSettingFileName maps that name back to one of the loaded
 * entries. Save writes every loaded entry.
 */
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Newtonsoft.Json;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Common.Config.TestSettings.Aud.ToneAudiometry
{
    public class SpeechBananaSettings : Settings
    {
        private readonly AsyncObservableCollection<SpeechBananaSetting> m_availableSpeechBananaSettings = new AsyncObservableCollection<SpeechBananaSetting>();
        private SpeechBananaSetting m_selectedSpeechBananaSetting;
        /// <summary>
        /// The default fill is black with alpha 48 of 255, so it is mostly transparent, while the
        /// phoneme color is fully opaque.
        /// </summary>
        private Color m_color = Color.FromArgb(48, 0, 0, 0);
        private Color m_phonemeColor = Color.FromArgb(255, 0, 0, 80);
        private double m_phonemeFontSize = 12;
        private double m_commonSoundIconSize = 50;
        private FontWeight m_phonemeFontWeight = FontWeights.Normal;

        public const string DataFolder = "SpeechBanana";
        public const string DataFileExtension = ".sbc";

        public SpeechBananaSettings()
        {
            string directoryPath = Path.Combine(SuiteProps.Configuration.DataPath, DataFolder);
            // Without the folder, the list stays empty and every lookup below yields null, so the
            // selection starts as null.
            if (Directory.Exists(directoryPath))
            {
                foreach (string filePath in Directory.GetFiles(directoryPath, $"*{DataFileExtension}"))
                {
                    m_availableSpeechBananaSettings.Add(new SpeechBananaSetting(filePath));
                }
            }

            m_selectedSpeechBananaSetting = m_availableSpeechBananaSettings.FirstOrDefault(s => CultureProps.IsLanguage(s.Language));
            if (m_selectedSpeechBananaSetting == null)
                m_selectedSpeechBananaSetting = m_availableSpeechBananaSettings.FirstOrDefault(s => CultureProps.IsLanguage("en"));
            // The last fallback takes the first file loaded, whose position follows the order in
            // which Directory.GetFiles returned the paths.
            if (m_selectedSpeechBananaSetting == null)
                m_selectedSpeechBananaSetting = m_availableSpeechBananaSettings.FirstOrDefault();
        }

        public double CommonSoundIconSize
        {
            get => m_commonSoundIconSize;
            set => SetProperty(value, ref m_commonSoundIconSize);
        }

        public Color Color
        {
            get => m_color;
            set => SetProperty(value, ref m_color);
        }

        public Color PhonemeColor
        {
            get => m_phonemeColor;
            set => SetProperty(value, ref m_phonemeColor);
        }

        public double PhonemeFontSize
        {
            get => m_phonemeFontSize;
            set => SetProperty(value, ref m_phonemeFontSize);
        }

        public FontWeight PhonemeFontWeight
        {
            get => m_phonemeFontWeight;
            set => SetProperty(value, ref m_phonemeFontWeight);
        }

        [JsonIgnore]
        public IObservableCollection<SpeechBananaSetting> AvailableSpeechBananaSettings => m_availableSpeechBananaSettings;

        [JsonIgnore]
        public SpeechBananaSetting SelectedSpeechBananaSetting
        {
            get => m_selectedSpeechBananaSetting;
            set => SetProperty(value, ref m_selectedSpeechBananaSetting);
        }

        public string SelectedSpeechBananaSettingFileName
        {
            get => m_selectedSpeechBananaSetting?.FileName;
            set
            {
                // An unknown or null name falls back to an entry named "English", then to the
                // first entry; with an empty list, the selection becomes null.
                SpeechBananaSetting newValue = m_availableSpeechBananaSettings.FirstOrDefault(n => n.FileName == value);

                if (newValue == null)
                    newValue = m_availableSpeechBananaSettings.FirstOrDefault(n => n.Name == "English") ?? m_availableSpeechBananaSettings.FirstOrDefault();

                SelectedSpeechBananaSetting = newValue;
            }
        }

        public void Save()
        {
            // Every loaded entry is saved, whether or not it is the selected one.
            foreach (SpeechBananaSetting setting in m_availableSpeechBananaSettings)
            {
                setting.Save(false);
            }
        }
    }
}
