/*
 * Holds equalization data as EQ and biquad point arrays, input and output gains and optional
 * compressor data; raises property changes and can be cloned.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;

namespace Common.Interfaces.Core.Common
{
    /// <summary>
    /// Stores a set of equalization points.
    /// </summary>
    public interface IEqualization : INotifyPropertyChanged, ICloneable
    {
        /// <summary>
        /// NullValueHandling.Ignore makes Json.NET omit this property from the JSON when it is
        /// null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        EqPoint[] EqualizationPoints { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        BiquadPoint[] BiquadPoints { get; set; }

        double InputGain { get; set; }
        double OutputGain { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        CompressorData CompressorData { get; set; }
    }
}
