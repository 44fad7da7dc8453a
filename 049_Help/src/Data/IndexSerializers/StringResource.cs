/*
 * One String element: a Key attribute, with the value as text.
 */
using System.Xml.Serialization;

namespace Help.Data.IndexSerializers
{
    public class StringResource
    {
        [XmlAttribute]
        public string Key;

        [XmlText]
        public string Value;
    }
}
