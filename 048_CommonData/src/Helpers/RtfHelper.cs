using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Documents;

namespace Common.Data.Helpers
{
  /// <summary>
  /// Moves rich text between RTF (as text or bytes) and flow documents.
  /// </summary>
  public static class RtfHelper
  {
    public static byte[] ToBytes(string rtf) => rtf == null ? null : Encoding.UTF8.GetBytes(rtf);

    public static string ToString(byte[] bytes) => bytes == null ? null : Encoding.UTF8.GetString(bytes);

    /// <summary>
    /// The document as RTF bytes; null for no document.
    /// </summary>
    public static byte[] GetBytes(FlowDocument document)
    {
      if (document == null)
        return null;
      using (var stream = new MemoryStream())
      {
        new TextRange(document.ContentStart, document.ContentEnd).Save(stream, DataFormats.Rtf);
        return stream.ToArray();
      }
    }

    public static string GetRtf(FlowDocument document) => ToString(GetBytes(document));

    /// <summary>
    /// Replaces the content of the document with the RTF bytes; no bytes leave it empty.
    /// </summary>
    public static void SetBytes(byte[] bytes, FlowDocument document)
    {
      if (document == null)
        return;
      var range = new TextRange(document.ContentStart, document.ContentEnd);
      if (bytes == null || bytes.Length == 0)
      {
        document.Blocks.Clear();
        return;
      }
      using (var stream = new MemoryStream(bytes))
      {
        range.Load(stream, DataFormats.Rtf);
      }
    }

    /// <summary>
    /// A new document holding the RTF.
    /// </summary>
    public static FlowDocument ToDocument(string rtf)
    {
      var document = new FlowDocument();
      SetBytes(ToBytes(rtf), document);
      return document;
    }

    /// <summary>
    /// The plain text of the RTF.
    /// </summary>
    public static string RtfToPlain(string rtf)
    {
      if (string.IsNullOrEmpty(rtf))
        return string.Empty;
      var document = ToDocument(rtf);
      return new TextRange(document.ContentStart, document.ContentEnd).Text;
    }

    /// <summary>
    /// Gives the target the font, colours and page settings of the source.
    /// </summary>
    public static void CopyDocumentProperties(FlowDocument source, FlowDocument target)
    {
      if (source == null || target == null)
        return;
      target.FontFamily = source.FontFamily;
      target.FontSize = source.FontSize;
      target.FontStyle = source.FontStyle;
      target.FontWeight = source.FontWeight;
      target.Foreground = source.Foreground;
      target.Background = source.Background;
      target.PagePadding = source.PagePadding;
      target.TextAlignment = source.TextAlignment;
    }

    /// <summary>
    /// Moves all blocks of the source to the end of the target.
    /// </summary>
    public static void MoveBlocks(FlowDocument source, FlowDocument target)
    {
      foreach (var block in source.Blocks.ToList())
      {
        source.Blocks.Remove(block);
        target.Blocks.Add(block);
      }
    }
  }
}
