/*
 * Declares a signal type property that can be both read and written.
 */
using Common.Interfaces.Enums;

namespace Modules.RemModule.ViewModels.RemCommon
{
    public interface ISignal
    {
        SignalType Signal { get; set;}
    }
}
