/*
 * Frequency range choices, with Undefined as the zero default.
 */
namespace Common.Interfaces.Enums
{
    public enum FrequencyRange
    {
        Undefined = 0,
        Normal = 1,
        Full = 2,
        Mid = 3,
        High = 4
    }
}
