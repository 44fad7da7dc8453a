/*
 * XML shape of one leaf index entry: the ID and two source keys are attributes, and the element
 * text is its display name.
 */
using System.Xml.Serialization;

namespace Help.Data.IndexSerializers
{
    public class IndexItem
    {
        [XmlAttribute] 
        public string ID = string.Empty;

        [XmlAttribute]
        public string TypeIDSource = string.Empty;
   
        [XmlAttribute]
        public string ShortTypeIDSource = string.Empty;
   
        [XmlText]
        public string ItemName;
    }
}
