/*
 * A Json.NET converter for Uri values that writes the original string and reads strings back into
 * a Uri. A JSON null maps to null in both directions. Other token types or strings that cannot be
 * turned into a Uri end in an InvalidOperationException.
 */
using System;
using Newtonsoft.Json;

namespace Common.Data.Helpers
{
  /// <summary>
  /// Converter for the Uri data class
  /// </summary>
  public class UriConverter : JsonConverter
  {
    public override bool CanConvert(Type objectType)
    {
      return (objectType.Equals(typeof(Uri)));
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
      // The empty catch also catches the exception from the default case, so every failure inside
      // leads to the general exception below.
      try
      {
        switch (reader.TokenType)
        {
          case JsonToken.String:
            return CreateUri((string)reader.Value);

          case JsonToken.Null:
            return null;

          default:
            string message = $"Unable to deserialize Uri from token type {reader.TokenType}";
            throw new InvalidOperationException(message);
        }
      }
      catch (Exception)
      {
      }
      throw new InvalidOperationException("Unhandled case for UriConverter. Check to see if this converter has been applied to the wrong serialization type.");
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
      if (value == null)
      {
        writer.WriteNull();
        return;
      }
      if (value is Uri uri)
      {
        // Writing OriginalString keeps the text exactly as it was given, including relative forms.
        writer.WriteValue(uri.OriginalString);
      }
      else
      {
        throw new InvalidOperationException("Unhandled case for UriConverter. Check to see if this converter has been applied to the wrong serialization type.");
      }
    }

    private static Uri CreateUri(string uriString)
    {
      // Tries an absolute Uri first, then RelativeOrAbsolute, so a string such as "a/b" becomes a
      // relative Uri instead of failing.
      if (Uri.TryCreate(uriString, UriKind.Absolute, out var uri) || 
        Uri.TryCreate(uriString, UriKind.Absolute, out uri) || 
        Uri.TryCreate(uriString, UriKind.RelativeOrAbsolute, out uri))
      {
        return uri;
      }
      string message = $"Unable to determine proper UriKind for Uri {uriString}";
      throw new InvalidOperationException(message);
    }
  }
}
