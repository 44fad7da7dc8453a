using Common.Interfaces.Enums;

namespace Common.Config.TestSettings.Rem.Lsm
{
    public partial class LsmSettings
    {
        /// <summary>The audiogram and the live speech map tests; a new array on every call.</summary>
        internal TestId[] GetDefaultTests()
        {
            return new TestId[]
            {
                TestId.Audiometry, TestId.LiveSpeechMap, TestId.HlLiveSpeechMap, TestId.Percentiles
            };
        }
    }
}
