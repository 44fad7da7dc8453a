/*
 * Root of the index XML: a HelpIndex element whose repeated IndexStructure children XmlSerializer
 * adds to the getter-only collection.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Help.Data.IndexSerializers
{
    [XmlRoot("HelpIndex")]
    public class IndexSerializer
    {
        private readonly ObservableCollection<IndexStructure> m_indexStructure = new ObservableCollection<IndexStructure>();

        [XmlElement("IndexStructure")]
        public ObservableCollection<IndexStructure> IndexStructures
        {
            get { return m_indexStructure; }
        }
    }
}
