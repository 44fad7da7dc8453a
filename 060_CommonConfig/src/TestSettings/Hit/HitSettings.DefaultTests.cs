using Common.Interfaces.Enums;

namespace Common.Config.TestSettings.Hit
{
    public partial class HitSettings
    {
        /// <summary>The audiogram, the hearing instrument test and its fittings; a new array on every call.</summary>
        internal TestId[] GetDefaultTests()
        {
            return new TestId[]
            {
                TestId.Audiometry, TestId.Hit, TestId.HitFitting, TestId.HitMPO
            };
        }
    }
}
