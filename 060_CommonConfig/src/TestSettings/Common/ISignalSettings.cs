using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Collections;

namespace Common.Config.TestSettings.Common
{
    /// <summary>
    /// ISignalSettings
    /// </summary>
    public interface ISignalSettings : ISettings
    {
        /// <summary>
        /// Signals
        /// </summary>
        AsyncObservableCollection<SignalType> Signals { get; set; }

        /// <summary>
        /// DefaultSignal
        /// </summary>
        SignalType DefaultSignal { get; }
    }
}
