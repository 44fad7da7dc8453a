using System.IO;
using Common.Config.Attributes;
using Common.SuiteTools;
using Newtonsoft.Json;

namespace Common.Config.Suite
{
    /// <summary>
    /// The colour theme: its name (none for the built-in colours) and whether it came from the
    /// OEM configuration. The theme is a XAML resource dictionary in the data path's Themes folder.
    /// </summary>
    public class ColorSettings : RootSettings
    {
        private string m_themeName;
        private bool m_isOEM;

        public string ThemeName
        {
            get => m_themeName;
            set => SetProperty(value, ref m_themeName);
        }

        [DoNotShow]
        public bool IsOEM
        {
            get => m_isOEM;
            set => SetProperty(value, ref m_isOEM);
        }

        [DoNotShow]
        [JsonIgnore]
        public string FilePath => Path.Combine(SuiteProps.Configuration.DataPath, "Themes", ThemeName + ".xaml");
    }
}
