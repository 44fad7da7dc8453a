/*
 * Read-only defaults for the pulse type and signal type used in VRA setup.
 */
using Common.Interfaces.Enums;

namespace Modules.VROAModule.ViewModels.Setup
{
    public interface IVRASettings
    {
        PulseType DefaultPulseType { get; }
        SignalType DefaultSignalType { get; }
    }
}
