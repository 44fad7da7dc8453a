using Common.Data.Helpers;

namespace Common.Data.Aud.Speech
{
    /// <summary>
    /// One presented word and whether it was repeated correctly.
    /// </summary>
    public class SpeechWord : ObservableData
    {
        private string m_word;
        private bool m_isCorrect;

        public string Word
        {
            get => m_word;
            set => SetProperty(value, ref m_word);
        }

        public bool IsCorrect
        {
            get => m_isCorrect;
            set => SetProperty(value, ref m_isCorrect);
        }
    }
}
