/*
 * Instrument styles; here None is zero, the default, while in HiLimiting and HiTubing None is 1.
 */
namespace Common.Interfaces.Enums
{
    public enum HiType
    {
        None = 0,
        BTE = 1,
        ITC = 2,
        ITE = 3,
        BODY = 4,
        CIC_Deep = 5,
        CIC_Shallow = 6,
        CIC = 7,
        OPEN = 8,
        ITEFull = 9,
        ITER = 10,
        RIC = 11,
        CustomBTE = 12,
        CustomRITE = 13
    }
}
