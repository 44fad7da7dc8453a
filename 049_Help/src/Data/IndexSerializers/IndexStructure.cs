/*
 * XML shape of one index category or group. Its attributes hold the tooltip, display name, ID and
 * source keys. Repeated Item children become leaves, and repeated RootItem children use this same
 * type, so groups nest recursively. Both collections are getter-only and are filled in place by
 * XmlSerializer.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Help.Data.IndexSerializers
{
    public class IndexStructure
    {
        private readonly ObservableCollection<IndexStructure> m_rootItems = new ObservableCollection<IndexStructure>();

        private readonly ObservableCollection<IndexItem> m_items = new ObservableCollection<IndexItem>();

        [XmlAttribute]
        public string HelpCategoryToolTip;

        [XmlAttribute]
        public string NameSource;

        [XmlAttribute]
        public string ID = string.Empty;

        [XmlAttribute]
        public string TypeIDSource = string.Empty;

        [XmlAttribute]
        public string ShortTypeIDSource = string.Empty;

        [XmlElement("RootItem")]
        public ObservableCollection<IndexStructure> RootItems
        {
            get { return m_rootItems; }
        }

        [XmlElement("Item")]
        public ObservableCollection<IndexItem> Items
        {
            get { return m_items; }
        }
    }
}
