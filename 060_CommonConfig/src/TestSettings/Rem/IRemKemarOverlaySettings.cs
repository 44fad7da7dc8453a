using Common.Config.Attributes;
using JetBrains.Annotations;
using Common.Config.TestSettings.Rem.Common;
using System.ComponentModel;
using LG = Localization.Suite.Config;

namespace Common.Config.TestSettings.Rem
{
    /// <summary>
    /// IRemKemarOverlaySettings
    /// </summary>
    public interface IRemKemarOverlaySettings : INotifyPropertyChanged
    {
        /// <summary>
        /// ShowKemar
        /// </summary>
        bool ShowKemar { get; set; }
    }
}
