/*
 * Limiting choices; None (1) is an explicit value, distinct from the zero Undefined.
 */
namespace Common.Interfaces.Enums
{
    public enum HiLimiting
    {
        Undefined = 0,
        None = 1,
        WideBand = 2,
        MultiChannel = 3
    }
}
