using System.ComponentModel;

namespace Common.Config.TestSettings.Rem
{
    /// <summary>
    /// IRemMpoOverlaySettings
    /// </summary>
    public interface IRemMpoOverlaySettings : INotifyPropertyChanged
    {
        /// <summary>
        /// ShowMpo
        /// </summary>
        bool ShowMpo { get; set; }
    }
}
