/*
 * A Json.NET converter that stores Bitmap values as JPEG-encoded bytes and decodes them back on
 * reading. The parameterless constructor takes its quality from VoSettings, or 90 if no settings
 * are found. The other constructor uses the given quality. The serializer writes the byte array
 * itself.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Newtonsoft.Json;
using Seldavex.MvvmTools.Helpers.Implementations;
using Common.Config.TestSettings.Vo;
using Common.SuiteTools;

namespace Common.Data.Helpers
{
  // https://www.newtonsoft.com/json/help/html/T_Newtonsoft_Json_JsonConverter.htm

  /// <summary>
  /// Convert a JPEG from a bitmap to a serialized smaller sized byte[]
  /// </summary>
  public class JpegConverter : JsonConverter
  {
    private const int DefaultJpeqQuality = 90;
    /// <summary>
    /// The JPEG quality passed to BitmapHelper when encoding, read once at construction.
    /// </summary>
    private readonly int m_quality = DefaultJpeqQuality;

    public JpegConverter()
    {
      var vosettings = SuiteProps.GetSetting<VoSettings>();
      m_quality = vosettings != null ? vosettings.JpeqQuality : DefaultJpeqQuality;
    }
    public JpegConverter(int quality)
    {
      m_quality = quality;
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
      // Values that are not a Bitmap are not written.
      if (value is Bitmap bitmap)
      {
        byte[] jpegData = BitmapHelper.BitmapToBytes(bitmap, ImageFormat.Jpeg, m_quality);
        serializer.Serialize(writer, jpegData);
      }
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
      byte[] jpegData = serializer.Deserialize<byte[]>(reader);
      return BitmapHelper.BytesToBitmap(jpegData);
    }

    public override bool CanConvert(Type objectType)
    {
      return objectType == typeof(Bitmap);
    }
  }
}
