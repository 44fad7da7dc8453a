using System;
using System.Collections.ObjectModel;

namespace Peldador.Gen2.Core.Interfaces
{
    /// <summary>
    /// Provides access to the feature interfaces that exist on this device.
    /// Should be accessed via an instance of <see cref="IPeldadorDevice"/>.
    /// </summary>
    /// <seealso cref="IPeldadorDevice"/>
    public interface IFeaturesCollection
    {
        /// <summary>
        /// Query the features supported by the current device.
        /// </summary>
        /// <returns>A read-only collection of the features provided by the device.</returns>
        ReadOnlyCollection<Type> SupportedFeatures { get; }

        /// <summary>
        /// Queries the device for a specific feature.
        /// </summary>
        /// <typeparam name="T">A type which represents the feature you wish to receive.</typeparam>
        /// <returns>An instance of <typeparamref name="T"/> for the feature, or null if it doesn't exist on the device.</returns>
        T GetFeatureInterface<T>() where T : class;
    }
}
