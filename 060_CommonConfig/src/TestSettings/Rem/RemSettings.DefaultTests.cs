using Common.Interfaces.Enums;

namespace Common.Config.TestSettings.Rem
{
    public partial class RemSettings
    {
        /// <summary>The audiogram and the real ear tests; a new array on every call.</summary>
        internal TestId[] GetDefaultTests()
        {
            return new TestId[]
            {
                TestId.Audiometry, TestId.REUR, TestId.REUG, TestId.REIG, TestId.REAR, TestId.REAG,
                TestId.REOR, TestId.REOG, TestId.RECD, TestId.MPO
            };
        }
    }
}
