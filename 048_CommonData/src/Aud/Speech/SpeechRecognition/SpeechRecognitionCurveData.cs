using Common.Data.Helpers.Calc;

namespace Common.Data.Aud.Speech.SpeechRecognition
{
    /// <summary>
    /// Speech recognition (SRT) points of one ear, with the SRT worked out from them.
    /// </summary>
    public class SpeechRecognitionCurveData : SpeechCurveData
    {
        private SrtScore m_srtScore;

        public SrtScore SrtScore
        {
            get => m_srtScore;
            set => SetProperty(value, ref m_srtScore);
        }
    }
}
