using Common.Interfaces.Enums;
using Common.Interfaces.Setup;

namespace Common.Interfaces.Core.Common
{
    /// <summary>
    /// Base interface for an object that can allow/deny features. Used by audiometer / hit to
    /// manage featues / options to control functionalities in the hardware.
    /// </summary>
    public interface IFeatureControl
    {
        /// <summary>
        /// IsAllowed and IsDenied are separate calls, so a feature may be neither allowed nor
        /// denied.
        /// </summary>
        bool IsAllowed(object feature);
        bool IsDenied(object feature);
        /// <summary>
        /// The feature is passed as object, so any feature enum such as AudFeature or HitFeature
        /// can be used.
        /// </summary>
        void Allow(object feature);
        void Deny(object feature);
        /// <summary>
        /// Text is the feature text shown for the device.
        /// </summary>
        string Text { get; } // e.g: "AUDD"
    }
}
