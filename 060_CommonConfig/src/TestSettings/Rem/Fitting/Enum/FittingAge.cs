using System;
using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using JetBrains.Annotations;
using LG = Localization.Suite.Config;

namespace Common.Config.TestSettings.Rem.Fitting.Enum
{
    /// <summary>
    /// FittingAge
    /// </summary>
    [PublicAPI]
    public enum FittingAge
    {
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined = -1,
        /// <summary>
        /// None
        /// </summary>
        None = 0,
        /// <summary>
        /// Defines an age of 1 month
        /// </summary>
        Month1 = 1,
        /// <summary>
        /// Defines an age of 2 months
        /// </summary>
        Months2 = 2,
        /// <summary>
        /// Defines an age of 3 months
        /// </summary>
        Months3 = 3,
        /// <summary>
        /// Defines an age of 4 months
        /// </summary>
        Months4 = 4,
        /// <summary>
        /// Defines an age of 5 months
        /// </summary>
        Months5 = 5,
        /// <summary>
        /// Defines an age of 6 months
        /// </summary>
        Months6 = 6,
        /// <summary>
        /// Defines an age of 7 months
        /// </summary>
        Months7 = 7,
        /// <summary>
        /// Defines an age of 8 months
        /// </summary>
        Months8 = 8,
        /// <summary>
        /// Defines an age of 9 months
        /// </summary>
        Months9 = 9,
        /// <summary>
        /// Defines an age of 10 months
        /// </summary>
        Months10 = 10,
        /// <summary>
        /// Defines an age of 11 months
        /// </summary>
        Months11 = 11,
        /// <summary>
        /// Defines an age of 12 months
        /// </summary>
        Months12 = 12,
        /// <summary>
        /// Defines an age of 13-15 months
        /// </summary>
        Months13To15 = 15,
        /// <summary>
        /// Defines an age of 16-18 months
        /// </summary>
        Months16To18 = 18,
        /// <summary>
        /// Defines an age of 19-21 months
        /// </summary>
        Months19To21 = 21,
        /// <summary>
        /// Defines an age of 22-24 months
        /// </summary>
        Months22To24 = 24,
        /// <summary>
        /// Defines an age of 3 years
        /// </summary>
        Years3 = 36,
        /// <summary>
        /// Defines an age of 4 years
        /// </summary>
        Years4 = 48,
        /// <summary>
        /// Defines an age of 5 years
        /// </summary>
        Years5 = 60,
        /// <summary>
        /// Defines an age of 6 years
        /// </summary>
        Years6 = 72,
        /// <summary>
        /// Defines an age of 7 years
        /// </summary>
        Years7 = 84,
        /// <summary>
        /// Defines an age of 8 years
        /// </summary>
        Years8 = 96,
        /// <summary>
        /// Defines an age of 9 years
        /// </summary>
        Years9 = 108,
        /// <summary>
        /// Defines an age of 10 years
        /// </summary>
        Years10 = 120,
        /// <summary>
        /// Defines an age of 11 years
        /// </summary>
        Years11 = 132,
        /// <summary>
        /// Defines an age of 12 years
        /// </summary>
        Years12 = 144,
        /// <summary>
        /// Defines an age of 13 years
        /// </summary>
        Years13 = 156,
        /// <summary>
        /// Defines an age of 14 years
        /// </summary>
        Years14 = 168,
        /// <summary>
        /// Defines an age of 15 years
        /// </summary>
        Years15 = 180,
        /// <summary>
        /// Defines an age of 16 years
        /// </summary>
        Years16 = 192,
        /// <summary>
        /// Defines an age of 17 years
        /// </summary>
        Years17 = 204,
        /// <summary>
        /// Defines an age of 18 years
        /// </summary>
        Years18 = 216,
        /// <summary>
        /// Adult
        /// </summary>
        Adult = 300
    }
}
