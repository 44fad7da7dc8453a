using Common.Interfaces.Enums;

namespace Common.Config.TestSettings.Aud
{
    public partial class AudSettings
    {
        /// <summary>All the audiometry tests; a new array on every call.</summary>
        internal TestId[] GetDefaultTests()
        {
            return new TestId[]
            {
                TestId.Audiometry, TestId.WordRecognition, TestId.SpeechRecognition, TestId.QuickSin,
                TestId.ToneDecay, TestId.Stenger, TestId.Sisi, TestId.Ablb, TestId.Act
            };
        }
    }
}
