/*
 * Converts AudStandard to and from JSON with Newtonsoft.Json. Reading accepts a string containing
 * "ANSI" or "IEC" (any case) or the integers 1 and 2, and maps everything else to Undefined.
 * Writing emits the enum name as a string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Common.Interfaces.Enums
{
    public class JsonAudStandardConverter : JsonConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (objectType == typeof(AudStandard))
            {
                JToken token = JToken.Load(reader);
                if (token.Type == JTokenType.String)
                {
                    string value = token.ToObject<string>();
                    // ANSI is tested first, so a string holding both, such as "ansi/iec", reads as
                    // ANSI.
                    if (value.IndexOf("ANSI", StringComparison.OrdinalIgnoreCase) != -1)
                        return AudStandard.ANSI;
                    else if (value.IndexOf("IEC", StringComparison.OrdinalIgnoreCase) != -1)
                        return AudStandard.IEC;
                }
                else if (token.Type == JTokenType.Integer)
                {
                    int value = token.ToObject<int>();
                    // Only 1 and 2 are matched, not cast, so 0 or 3 fall through to Undefined.
                    if (value == 1)
                        return AudStandard.ANSI;
                    else if (value == 2)
                        return AudStandard.IEC;
                }
            }
            return AudStandard.Undefined;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value is AudStandard)
            {
                // The written name reads back through the string branch, so "IEC" becomes IEC,
                // while "Undefined" contains neither keyword and stays Undefined.
                serializer.Serialize(writer, value.ToString()); // Write as string name
            }
            else
            {
                serializer.Serialize(writer, value); // fallback
            }
        }

        public override bool CanConvert(Type type) => type == typeof(AudStandard);
        public override bool CanWrite => true;
    }
}
