/*
 * Fitting age buckets whose numeric values are months of age: single months up to 12, then
 * three-month spans labelled by their upper month, then whole years. Undefined is -1 and None is
 * 0, so both sort below every real age.
 */
namespace Common.Interfaces.Targets
{
    public enum FittingAge
    {
        Undefined = -1,
        None = 0,
        Month1 = 1,
        Months2 = 2,
        Months3 = 3,
        Months4 = 4,
        Months5 = 5,
        Months6 = 6,
        Months7 = 7,
        Months8 = 8,
        Months9 = 9,
        Months10 = 10,
        Months11 = 11,
        Months12 = 12,
        Months13To15 = 15,
        Months16To18 = 18,
        Months19To21 = 21,
        Months22To24 = 24,
        Years3 = 36,
        Years4 = 48,
        Years5 = 60,
        Years6 = 72,
        Years7 = 84,
        Years8 = 96,
        Years9 = 108,
        Years10 = 120,
        Years11 = 132,
        Years12 = 144,
        Years13 = 156,
        Years14 = 168,
        Years15 = 180,
        Years16 = 192,
        Years17 = 204,
        Years18 = 216,
        /// <summary>
        /// At 720 months Adult sits far above Years18, so numeric comparisons rank it last.
        /// </summary>
        Adult = 720
    }
}
