/*
 * Signal types for Hit tests, linked to SignalType and given a compatibility JSON converter.
 */
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.JsonConverters;
using Seldavex.MvvmTools.Converters;
using Newtonsoft.Json;

namespace Common.Interfaces.Core.Hit
{
    [ParentEnum(typeof(SignalType))]
    [JsonConverter(typeof(JsonEnumCompatibilityConverter<HitSignalType>), "BbnByrneO", HitSignalType.BbnByrne)]
    public enum HitSignalType
    {
        Undefined,
        Tone = 3,
        /// <summary>
        /// Later members are implicit, so BbnPink is 13 and Icra is 22; inserting one shifts every
        /// later value.
        /// </summary>
        BbnWhite = 12,
        BbnPink,
        BbnAnsi,
        BbnByrne,
        PrnWhite,
        PrnPink,
        PrnAnsi,
        PrnByrne,

        Chirp,

        Ists,

        Icra
    }
}
