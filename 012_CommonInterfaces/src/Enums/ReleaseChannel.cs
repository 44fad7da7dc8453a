/*
 * Release channels, numbered implicitly from Release at 0 to Internal at 4.
 */
namespace Common.Interfaces.Enums
{
    public enum ReleaseChannel
    {
        Release,
        PreRelease,
        Beta,
        Alpha,
        Internal
    }
}
