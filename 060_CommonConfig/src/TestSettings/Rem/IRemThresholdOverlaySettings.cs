using Common.Config.Attributes;
using JetBrains.Annotations;
using Common.Config.TestSettings.Rem.Common;
using System.ComponentModel;
using LG = Localization.Suite.Config;
using JetBrains.Annotations;

namespace Common.Config.TestSettings.Rem
{
    /// <summary>
    /// IRemThresholdOverlaySettings
    /// </summary>
    public interface IRemThresholdOverlaySettings : INotifyPropertyChanged
    {
        /// <summary>
        /// ShowThreshold
        /// </summary>
        bool ShowThreshold { get; set; }
        /// <summary>
        /// ShowUcl
        /// </summary>
        bool ShowUcl { get; set; }
    }
}
