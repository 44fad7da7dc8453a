/*
 * Defines the contract a REM module view model offers on top of its module and view-model bases,
 * with change notification. It exposes five read-only members: the hardware, the REM core, the
 * general REM settings, the signals view model and the playlist manager.
 */
using Common.Config.TestSettings.Rem.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Hardware;
using Common.Interfaces.Playlists;
using Seldavex.MvvmTools.Interfaces;
using Modules.BaseModule.ViewModels;
using Modules.BaseModule.ViewModels.RemHit;
using System.ComponentModel;

namespace Modules.RemModule.ViewModels
{
    public interface IRemViewModel : IModuleViewModel, IViewModel, INotifyPropertyChanged
    {
        IHardware Hardware { get; }
        IRemHitCore RemHitCore { get; }
        GeneralRemSettings GeneralRemSettings { get; }
        ISignalsViewModel SignalsViewModel { get; }
        IPlaylistManager PlaylistManager { get;  }
    }
}
