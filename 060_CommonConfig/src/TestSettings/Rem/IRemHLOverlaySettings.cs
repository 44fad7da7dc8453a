using System.ComponentModel;

namespace Common.Config.TestSettings.Rem
{
    /// <summary>
    /// IRemHLOverlaySettings
    /// </summary>
    public interface IRemHLOverlaySettings : INotifyPropertyChanged
    {
        /// <summary>
        /// ShowCanoe
        /// </summary>
        bool ShowCanoe { get; set; }
    }
}
