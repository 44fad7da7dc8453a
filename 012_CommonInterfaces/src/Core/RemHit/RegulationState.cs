
/*
 * Overall level regulation status, as read from ILevelRegulator.State.
 */
namespace Common.Interfaces.Core.RemHit
{
    public enum RegulationState
    {
		Undefined,
        Start,
        Stop,
        Regulating,
        LevelReached,
        Warning,
        Error
    }
}
