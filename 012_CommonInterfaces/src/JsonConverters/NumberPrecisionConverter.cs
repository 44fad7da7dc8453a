/*
 * Rounds on the way out only. A plain double, float or decimal is rounded directly; any other
 * value is turned into a JSON tree with the given serializer, and each floating-point number in
 * that tree is rounded before the tree is written.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Common.Interfaces.JsonConverters
{
    /// <summary>
    /// Writes a number, or the numbers inside a value (arrays, points), rounded to a number of decimals;
    /// with trimWhole, a whole number is written without decimals. Reading is left to the serializer.
    /// </summary>
    public class NumberPrecisionConverter : JsonConverter
    {
        private readonly int m_decimals;
        private readonly bool m_trimWhole;

        public NumberPrecisionConverter(int decimals) : this(decimals, false)
        {
        }

        public NumberPrecisionConverter(int decimals, bool trimWhole)
        {
            m_decimals = decimals;
            m_trimWhole = trimWhole;
        }

        public override bool CanRead => false;

        /// <summary>
        /// Accepts every type, so it acts on whatever it is attached to.
        /// </summary>
        public override bool CanConvert(Type objectType) => true;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) => throw new NotSupportedException();

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value is double || value is float || value is decimal)
            {
                writer.WriteValue(Round(Convert.ToDouble(value)));
                return;
            }
            JToken token = value == null ? JValue.CreateNull() : JToken.FromObject(value, serializer);
            // Integer tokens are left as they are; the matching numbers are collected first and
            // then changed.
            foreach (JValue number in ((token as JContainer)?.DescendantsAndSelf() ?? new[] { token }).OfType<JValue>().Where(v => v.Type == JTokenType.Float).ToList())
            {
                number.Value = Round(Convert.ToDouble(number.Value));
            }
            token.WriteTo(writer);
        }

        private object Round(double value)
        {
            // Math.Round rounds midpoints to even and takes 0 to 15 decimals; with 2 decimals,
            // 3.14159 becomes 3.14 and 2.125 becomes 2.12.
            double number = Math.Round(value, m_decimals);
            // NaN and infinities fail these tests and stay doubles; with 2 decimals, 2.999 rounds
            // to 3.0 and is written as 3.
            if (m_trimWhole && number == Math.Truncate(number) && Math.Abs(number) < long.MaxValue)
            {
                return (long)number;
            }
            return number;
        }
    }
}
