using System.Collections.Generic;
using System.IO;
using Common.SuiteTools;
using Newtonsoft.Json;

namespace Common.Print.ViewModels.Standard
{
    /// <summary>
    /// Header texts (by header id) and the journal label that every template shares, kept in
    /// "PrintHeaderSettings.json" of the common settings path; read on first use, written with each
    /// saved template.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PrintHeaderSettings
    {
        private static PrintHeaderSettings s_current;

        [JsonProperty(nameof(HeaderText))]
        private readonly Dictionary<int, string> m_headerText = new Dictionary<int, string>();

        [JsonProperty(nameof(JournalLabel))]
        private string m_journalLabel;

        private static string FilePath => Path.Combine(SuiteProps.Configuration.CommonSettingsPath, "PrintHeaderSettings.json");

        private static PrintHeaderSettings Current
        {
            get
            {
                if (s_current == null)
                {
                    s_current = new PrintHeaderSettings();
                    if (File.Exists(FilePath))
                    {
                        SuiteProps.LoadJson(s_current, FilePath);
                    }
                }
                return s_current;
            }
        }

        public static Dictionary<int, string> HeaderText => Current.m_headerText;

        public static string JournalLabel
        {
            get => Current.m_journalLabel;
            set => Current.m_journalLabel = value;
        }

        public static bool Save()
        {
            return SuiteProps.SaveJson(Current, FilePath);
        }
    }
}
