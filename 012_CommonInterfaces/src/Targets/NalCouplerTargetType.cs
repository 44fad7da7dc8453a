/*
 * Selects the coupler target kind, REIR or REAR; zero means unset.
 */
namespace Common.Interfaces.Targets
{
    public enum NalCouplerTargetType
    {
        Undefined = 0,
        REIR = 1,
        REAR = 2
    }
}
