/*
 * Compression speeds, from Undefined at 0 to Dual at 3.
 */
namespace Common.Interfaces.Enums
{
    public enum HiCompressionSpeed
    {
        Undefined = 0,
        Slow = 1,
        Fast = 2,
        Dual = 3
    }
}
