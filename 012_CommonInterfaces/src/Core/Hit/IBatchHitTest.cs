/*
 * Runs a settable list of Hit tests as one batch; ActiveTest exposes the current one. SignalType
 * is nullable, and AutoSkipReferenceGainTest is a flag.
 */
using System.ComponentModel;
using System.Collections.Generic;

namespace Common.Interfaces.Core.Hit
{
    public interface IBatchHitTest : INotifyPropertyChanged
    {
        IList<IHitTest> Tests { get; set; }
        IHitTest ActiveTest { get; }

        bool Start();
        void Stop();
        bool IsRunning { get; }

        HitSignalType? SignalType { get; set; }
        bool AutoSkipReferenceGainTest { get; set; }
    }
}
