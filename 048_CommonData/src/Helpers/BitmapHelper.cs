using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace Common.Data.Helpers
{
  /// <summary>
  /// Encodes bitmaps to image file bytes and back.
  /// </summary>
  public static class BitmapHelper
  {
    /// <summary>
    /// The bitmap encoded in <paramref name="format"/>; a JPEG is written at <paramref name="quality"/> (0-100).
    /// </summary>
    public static byte[] BitmapToBytes(Bitmap bitmap, ImageFormat format, int quality)
    {
      if (bitmap == null)
        return null;
      using (var stream = new MemoryStream())
      {
        var encoder = ImageCodecInfo.GetImageEncoders().FirstOrDefault(e => e.FormatID == format.Guid);
        if (encoder != null && format.Guid == ImageFormat.Jpeg.Guid)
        {
          using (var parameters = new EncoderParameters(1))
          {
            parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
            bitmap.Save(stream, encoder, parameters);
          }
        }
        else
        {
          bitmap.Save(stream, format);
        }
        return stream.ToArray();
      }
    }

    /// <summary>
    /// The bitmap in image file bytes; null for no bytes.
    /// </summary>
    public static Bitmap BytesToBitmap(byte[] data)
    {
      if (data == null || data.Length == 0)
        return null;
      using (var stream = new MemoryStream(data))
      using (var image = Image.FromStream(stream))
      {
        return new Bitmap(image);
      }
    }
  }
}
