using Common.Data.Aud.Speech;

namespace Common.Data.Aud.WordRecognition
{
    /// <summary>
    /// Word recognition points of one ear: the score at each presented level.
    /// </summary>
    public class WordRecognitionCurveData : SpeechCurveData
    {
    }
}
