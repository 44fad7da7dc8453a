/*
 * Names the limiting mode, off, wideband or multichannel; zero means unset.
 */
namespace Common.Interfaces.Targets
{
    public enum NalLimiting
    {
        Undefined = 0,
        Off = 1,
        WideBand = 2,
        MultiChannel = 3
    }
}
