/*
 * Names the listening environment for a fitting; zero means unset.
 */
namespace Common.Interfaces.Targets
{
    public enum FittingEnvironmentType
    {
        Undefined = 0,
        Quiet = 1,
        Noise = 2,
    }
}
