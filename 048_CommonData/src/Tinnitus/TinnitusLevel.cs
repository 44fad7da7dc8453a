/*
 * Stores the tinnitus level per ear in a two-element array, with index 0 for the left ear and
 * index 1 for the right. It also holds noise shapes and the signal type. Derived properties are
 * excluded from both JSON and cloning.
 */
using Common.Interfaces.Core.Aud;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Data.Tinnitus
{
    [JsonObject(MemberSerialization.OptIn)]
    public class TinnitusLevel
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double?[] Level { get; set; } = new double?[2];
        [JsonIgnore]
        [CloneIgnore]
        public double? LeftLevel => Level?[0];
        [JsonIgnore]
        [CloneIgnore]
        public double? RightLevel => Level?[1];
        [JsonIgnore]
        [CloneIgnore]
        public double? MonouralLevel => IsBinaural ? default(double?) : Level?[0] ?? Level?[1];
        [JsonIgnore]
        [CloneIgnore]
        public bool IsBinaural => Level?[0] != null && Level?[1] != null;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public ITinnitusSignal.NoiseShape[] NoiseShape { get; set; }
        [JsonIgnore]
        [CloneIgnore]
        public ITinnitusSignal.NoiseShape? NoiseShapeLo => NoiseShape?[0];
        [JsonProperty]
        public ITinnitusSignal.SignalShapeType SignalType { get; set; }
    }
}
