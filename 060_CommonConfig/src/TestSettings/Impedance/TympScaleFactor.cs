using Common.Config.Attributes;
using LG = Localization.Suite.Config;

namespace Common.Config.TestSettings.Impedance
{
    /// <summary>
    /// TympScaleFactor
    /// </summary>
    public enum TympScaleFactor
    {

        /// <summary>
        /// Scale factor is automatic
        /// </summary>
        Auto = 0,
        /// <summary>
        /// Scale factor is 0.5
        /// </summary>
        S0_5 = 1,
        /// <summary>
        /// Scale factor is 1
        /// </summary>
        S1 = 2,

        /// <summary>
        /// Scale factor is 1.5
        /// </summary>
        S1_5 = 3,

        /// <summary>
        /// Scale factor is 2
        /// </summary>
        S2_0 = 4,

        /// <summary>
        /// Scale factor is 2.5
        /// </summary>
        S2_5 = 5,

        /// <summary>
        /// Scale factor is 3
        /// </summary>
        S3_0 = 6,

        /// <summary>
        /// Scale factor is 3.5
        /// </summary>
        S3_5 = 7,

        /// <summary>
        /// Scale factor is 4
        /// </summary>
        S4_0 = 8,

        /// <summary>
        /// Scale factor is 4.5
        /// </summary>
        S4_5 = 9,

        /// <summary>
        /// Scale factor is 5
        /// </summary>
        S5_0 = 10
    }
}
