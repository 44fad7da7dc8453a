using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace NoahData
{
    /// <summary>
    /// An element of the Noah HIT exchange XML.
    /// </summary>
    public class NoahHitXElement : XElement
    {
        public NoahHitXElement(string name, object content = null) : base(name, content)
        {
        }
    }

    /// <summary>
    /// Child lookups by local name; a null element gives null (or no children), so lookups chain
    /// over missing parts.
    /// </summary>
    public static class NoahXElementExtensions
    {
        public static XElement NoahHitElement(this XElement element, string name)
            => element?.NoahHitElements(name).FirstOrDefault();

        public static IEnumerable<XElement> NoahHitElements(this XElement element, string name)
            => element?.Elements().Where(e => e.Name.LocalName == name) ?? Enumerable.Empty<XElement>();

        public static XElement NoahAudElement(this XElement element, string name)
            => element?.Elements().FirstOrDefault(e => e.Name.LocalName == name);
    }
}
