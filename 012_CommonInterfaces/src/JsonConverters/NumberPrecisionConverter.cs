using System;
using Newtonsoft.Json;

namespace Common.Interfaces.JsonConverters
{
    /// <summary>
    /// Writes a number rounded to a number of decimals; with trimWhole, a whole number is written
    /// without decimals. Reading is left to the serializer.
    /// </summary>
    public class NumberPrecisionConverter : JsonConverter
    {
        private readonly int m_decimals;
        private readonly bool m_trimWhole;

        // The serializer matches a [JsonConverter] attribute's arguments to a constructor exactly,
        // so the one-argument form needs its own.
        public NumberPrecisionConverter(int decimals)
            : this(decimals, false)
        {
        }

        public NumberPrecisionConverter(int decimals, bool trimWhole)
        {
            m_decimals = decimals;
            m_trimWhole = trimWhole;
        }

        public override bool CanRead => false;

        public override bool CanConvert(Type objectType) => objectType == typeof(double) || objectType == typeof(double?);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) => throw new NotSupportedException();

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            double number = Math.Round(Convert.ToDouble(value), m_decimals);
            if (m_trimWhole && number == Math.Truncate(number) && Math.Abs(number) < long.MaxValue)
            {
                writer.WriteValue((long)number);
            }
            else
            {
                writer.WriteValue(number);
            }
        }
    }
}
