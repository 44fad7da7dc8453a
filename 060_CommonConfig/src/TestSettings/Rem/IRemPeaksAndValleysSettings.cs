using System.ComponentModel;

namespace Common.Config.TestSettings.Rem
{
    /// <summary>
    /// IRemPeaksAndValleysSettings
    /// </summary>
    public interface IRemPeaksAndValleysSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// ShowPeaksAndValleys
        /// </summary>
        bool ShowPeaksAndValleys { get; set; }
    }
}
