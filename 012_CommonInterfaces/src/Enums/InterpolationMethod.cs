/*
 * Interpolation choices, numbered implicitly, so Undefined is 0 and None is 1.
 */
namespace Common.Interfaces.Enums
{
    public enum InterpolationMethod
    {
        Undefined,
        None,
        Cosine,
        Cubic,
        Linear,
        CatmullRom,
        Akima,
        Console
    }
}
