using Common.Config.Attributes;
using JetBrains.Annotations;
using Common.Config.TestSettings.Rem.Common;
using Seldavex.MvvmTools.Collections.Interfaces;
using System.ComponentModel;
using LG = Localization.Suite.Config;

namespace Common.Config.TestSettings.Rem
{
    /// <summary>
    /// IRemTargetOverlaySettings
    /// </summary>
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public interface IRemTargetOverlaySettings : INotifyPropertyChanged
    {
        /// <summary>
        /// ShowTargets
        /// </summary>
        bool ShowTargets { get; set; }

        /// <summary>
        /// ShowTargetForCurrentLevel
        /// </summary>
        bool ShowTargetForCurrentLevel { get; set; }

        /// <summary>
        /// TargetLevels
        /// </summary>
        IObservableCollection<int> TargetLevels { get; set; }
    }
}
