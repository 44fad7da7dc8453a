/*
 * Names three product kinds, numbered 0 to 2 in declaration order.
 */
namespace Hardware.CommonHardware
{
    public enum ProductType
    {
        AUD,
        REM,
        HIT,
    }
}
