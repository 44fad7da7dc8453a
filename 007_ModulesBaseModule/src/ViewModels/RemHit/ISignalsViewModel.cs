/*
 * Describes a signal view model. It holds the selected signal type and test signal and an active
 * flag. It also exposes two media player view models, one for files and one for CD, each with a
 * read-only visibility flag.
 */
using System.ComponentModel;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Modules.BaseModule.ViewModels.Common;

namespace Modules.BaseModule.ViewModels.RemHit
{
    public interface ISignalsViewModel : INotifyPropertyChanged
    {
        #region -- Properties --
        SignalType SignalType { get; set; }
        ITestSignal TestSignal { get; set; }
        bool IsActive { get; set; }
        bool IsFilePlayerVisible { get; }
        MediaPlayerViewModel FilePlayerViewModel { get; }
        bool IsCdPlayerVisible { get; }
        MediaPlayerViewModel CdPlayerViewModel { get; }
        #endregion
    }
}
