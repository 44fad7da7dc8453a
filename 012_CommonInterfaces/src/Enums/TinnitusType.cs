/*
 * Tinnitus sound descriptions, with Undefined as the zero default.
 */
namespace Common.Interfaces.Enums
{
    public enum TinnitusType
    {
        Undefined = 0,
        Ringing = 1,
        Whistling = 2,
        Hissing = 3,
        Roaring = 4,
        Humming = 5
    }
}
