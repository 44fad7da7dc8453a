/*
 * XML root written by IndexBuilder.SerializeNode: a Resource element wrapping a ResourceDictionary
 * list of unqualified String elements.
 */
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Help.Data.IndexSerializers
{
    [XmlRoot("Resource")]
    public class SerializeResource
    {

        [XmlArrayItem("String", Type = typeof(StringResource), Form = XmlSchemaForm.Unqualified), XmlArray]
        public List<StringResource> ResourceDictionary = new List<StringResource>();
    }
}
