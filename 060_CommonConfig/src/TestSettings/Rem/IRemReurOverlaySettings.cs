using Common.Config.Attributes;
using JetBrains.Annotations;
using Common.Config.TestSettings.Rem.Common;
using System.ComponentModel;
using LG = Localization.Suite.Config;

namespace Common.Config.TestSettings.Rem
{
    /// <summary>
    /// IRemReurOverlaySettings
    /// </summary>
    public interface IRemReurOverlaySettings : INotifyPropertyChanged
    {
        /// <summary>
        /// ShowReur
        /// </summary>
        bool ShowReur { get; set; }
    }
}
