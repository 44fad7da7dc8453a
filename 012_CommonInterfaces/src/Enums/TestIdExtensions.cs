namespace Common.Interfaces.Enums
{
    public static class TestIdExtensions
    {
        /// <summary>
        /// The test whose data set holds this test's curves, so that variants of a test share one:
        /// a gain is kept with the response it is measured as (REUG with REUR, REAG and REIG with REAR,
        /// REOG with REOR); every other test keeps its own.
        /// </summary>
        public static TestId ToDataSetId(this TestId testId)
        {
            switch (testId)
            {
                case TestId.REUG:
                    return TestId.REUR;
                case TestId.REAG:
                case TestId.REIG:
                    return TestId.REAR;
                case TestId.REOG:
                    return TestId.REOR;
            }
            return testId;
        }

        /// <summary>A test whose curves are taken relative to the unaided curve (REUR), so that it shows none without one: the insertion gain.</summary>
        public static bool RequireReur(this TestId testId) => testId == TestId.REIG;

        /// <summary>A test of the REM or LSM module.</summary>
        public static bool IsRemLsm(this TestId testId) => testId.ToModuleId() is ModuleId.Rem or ModuleId.Lsm;

        /// <summary>
        /// The module a test belongs to, from the ranges of <see cref="TestId"/>; None for an
        /// unassigned id.
        /// </summary>
        public static ModuleId ToModuleId(this TestId testId)
        {
            switch (testId)
            {
                case TestId.LiveSpeechMap:
                case TestId.HlLiveSpeechMap:
                case TestId.Percentiles:
                    return ModuleId.Lsm;
                case TestId.VideoOtoscopy:
                    return ModuleId.Vo;
                case TestId.Hls:
                case TestId.Mha:
                    return ModuleId.HlsMha;
                case TestId.Tinnitus:
                    return ModuleId.Tinnitus;
                case TestId.Sampling:
                case TestId.HintAidReceiver:
                case TestId.HintReceiver:
                    return ModuleId.Rem;
                case TestId.AcousticRiseTime:
                    return ModuleId.Hit;
            }

            if (testId >= TestId.Audiometry && testId <= TestId.AudReserveLast)
                return ModuleId.Aud;
            if (testId >= TestId.Target && testId <= TestId.RemReserveLast)
                return ModuleId.Rem;
            if (testId >= TestId.Tymp && testId <= TestId.TympReserveLast)
                return ModuleId.Impedance;
            if (testId >= TestId.Hit && testId <= TestId.HitReserveLast)
                return ModuleId.Hit;
            if (testId >= TestId.VROA && testId <= TestId.ScreeningVRA)
                return ModuleId.VROA;
            if (testId >= TestId.VngGaze && testId <= TestId.VngSaccade)
                return ModuleId.VNG;
            return ModuleId.None;
        }
    }
}
