/*
 * Names whether the fitting language is tonal; zero means unset.
 */
namespace Common.Interfaces.Targets
{
    public enum FittingLanguage
    {
        Undefined = 0,
        NonTonal = 1,
        Tonal = 2,
    }
}
