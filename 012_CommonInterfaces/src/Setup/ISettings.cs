using System.ComponentModel;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Setup
{
    /// <summary>A settings object.</summary>
    public interface ISettings : INotifyPropertyChanged, System.ICloneable
    {
        /// <summary>The level kept for <paramref name="propertyName"/>, else <paramref name="defaultAccessLevel"/>, else the base level</summary>
        AccessLevel GetAccessLevel(string propertyName, AccessLevel? defaultAccessLevel = null);

        void SetAccessLevel(string propertyName, AccessLevel accessLevel);
    }
}
