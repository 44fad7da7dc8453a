using System.Linq;
using System.Xml;

namespace Common.Data.Helpers
{
  public static class XmlHelper
  {
    /// <summary>
    /// The text without the characters that XML does not allow (e.g. control characters).
    /// </summary>
    public static string SanitizeXmlString(string text)
    {
      if (string.IsNullOrEmpty(text))
        return text;
      return new string(text.Where(XmlConvert.IsXmlChar).ToArray());
    }
  }
}
