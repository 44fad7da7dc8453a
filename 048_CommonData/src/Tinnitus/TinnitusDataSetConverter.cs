/*
 * Read-only Json.NET converter for the tinnitus point collection. An object token is deserialized
 * as the collection. A string token is read as a byte array and stored as LegacyData on the static
 * Target, which TinnitusDataSet sets during its own deserialization. Exceptions are logged instead
 * of being thrown.
 */
using System;
using Common.Data.Helpers;
using Common.SuiteTools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Common.Data.Tinnitus
{
    public class TinnitusDataSetConverter : JsonConverter
    {
        public static TinnitusDataSet Target;
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (objectType == typeof(AsyncObservableDataCollection<TinnitusPoint>))
            {
                try
                {
                    if (reader.TokenType == JsonToken.StartObject)
                    {
                        var newData = JToken.Load(reader);
                        return newData.ToObject<AsyncObservableDataCollection<TinnitusPoint>>(serializer);
                    }

                    // Json.NET reads a base64 string token as a byte array.
                    if (reader.TokenType == JsonToken.String && reader.TokenType == JsonToken.String)
                    {
                        var newData = JToken.Load(reader);
                        var legacyData = newData.ToObject<byte[]>();
                        Target.LegacyData = legacyData;
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogger.Log("TinnitusData", ex);
                }
                // Reached after a legacy string, any other token or a caught error, so the data
                // set receives an empty collection rather than null.
                return new AsyncObservableDataCollection<TinnitusPoint>();
            }

            // Other types are not handled here, and CanConvert limits the converter to the
            // collection type.
            return null;
        }

        /// <summary>
        /// Returning false makes Json.NET write the collection with its default handling, so
        /// WriteJson is not called.
        /// </summary>
        public override bool CanWrite
        {
            get { return false; }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override bool CanConvert(Type type)
        {
            return type == typeof(AsyncObservableDataCollection<TinnitusPoint>);
        }
    }
}
