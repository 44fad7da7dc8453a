/*
 * Remembers the names of the last used speech material and the last played playlist; each setter
 * goes through SetProperty, like the other settings classes.
 */
namespace Common.Config.TestSettings.Common
{
    public class SpeechMaterialSettings : Settings
    {
        // Last used SpeechMaterial
        private string m_lastSpeechMaterialName;
        public string LastSpeechMaterialName
        {
            get { return m_lastSpeechMaterialName; }
            set { SetProperty(value, ref m_lastSpeechMaterialName); }
        }

        // Last played playlist
        private string m_lastPlaylistName;
        public string LastPlaylistName
        {
            get { return m_lastPlaylistName; }
            set { SetProperty(value, ref m_lastPlaylistName); }
        }
    }
}
