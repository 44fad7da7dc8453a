/*
 * Enumerates the modes a VRA test can be entered in.
 */
namespace Modules.VROAModule.ViewModels
{
    public enum TestModeEntry
    {
        Manual,
        Screen,
        Automatic,
        Conditioning,
        VideoOnly
    }
}
