/*
 * Circuit types for the Hi settings; Undefined is the zero default.
 */
namespace Common.Interfaces.Enums
{
    public enum HiCircuitType
    {
        Undefined = 0,
        WDRC = 1,
        Linear = 2,
        Digital = 3
    }
}
