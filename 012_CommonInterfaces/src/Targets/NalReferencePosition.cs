/*
 * Names the reference position for a target; zero means unset.
 */
namespace Common.Interfaces.Targets
{
    public enum NalReferencePosition
    {
        Undefined = 0,
        HeadSurface = 1,
        UnditurbedField = 2,
    }
}
