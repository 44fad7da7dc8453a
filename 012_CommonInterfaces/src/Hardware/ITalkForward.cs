/*
 * Exposes talk-forward capabilities and an Enable call that takes the wanted on/off state and
 * returns a bool.
 */
namespace Common.Interfaces.Hardware
{
    public interface ITalkForward
    {
        TalkForwardCaps Capabilities { get; }
        bool Enable(bool doEnable);
    }
}
