/*
 * Builds the help index tree from an XML resource embedded in the assembly and keeps it in one
 * static collection that every caller shares. DeserializeHelpIndex merges the help resource
 * dictionaries into the running application and looks up the manifest resource name under the
 * "HelpIndex.MainWindow" key. It then deserializes that resource into IndexSerializer and turns
 * each IndexStructure into HelpTreeViewItem nodes at most three levels deep. Each call appends to
 * the same collection, so callers check that it is empty first. SerializeNode is a separate path
 * that writes a compiled .resources stream out as an XML file of sorted strings with dotted keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Resources;
using System.Runtime.Serialization;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;

using Help.Data.IndexSerializers;

namespace Help.Data
{
    public static class IndexBuilder
    {
        /// <summary>
        /// Filled only by DeserializeHelpIndex and never cleared here, so a second call appends a
        /// second copy of every node.
        /// </summary>
        private static ObservableCollection<HelpTreeViewItem> m_indexCollection = new ObservableCollection<HelpTreeViewItem>();

        public static ObservableCollection<HelpTreeViewItem> IndexCollection
        {
            get { return m_indexCollection; }
        }

        internal static void DeserializeHelpIndex()
        {
            System.Windows.Application thisApplication = System.Windows.Application.Current;
            if (thisApplication == null)
            { }
            else
            {
                // The merge comes first so that the "HelpIndex.MainWindow" key and the node style
                // and tooltip resources can be found when they are looked up below.
                thisApplication.Resources.MergedDictionaries.LoadHelpResourceDictionary();
            }

            // The resource key resolves to the manifest resource name of the index XML inside this
            // assembly.
            using (Stream stream = typeof(IndexBuilder).Assembly
                       .GetManifestResourceStream((string)System.Windows.Application.Current.FindResource("HelpIndex.MainWindow")))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(IndexSerializer));
                // Elements or attributes that the serializer types do not map are reported through
                // these events rather than stopping deserialization.
                serializer.UnknownNode += UnknownNodeFound;
                serializer.UnknownAttribute += UnknownAttributeFound;

                IndexSerializer deserializedData = (IndexSerializer)serializer.Deserialize(stream);

                if (deserializedData != null)
                {
                    // Each IndexStructure adds its direct Item elements as top-level leaves first,
                    // then one expandable node for each RootItem.
                    foreach (var structure in deserializedData.IndexStructures)
                    {
                        foreach (var item in structure.Items)
                        {
                            HelpTreeViewItem treeViewItem = new HelpTreeViewItem
                            {
                                Header = item.ItemName, 
                                ID = item.ID, 
                                TypeIDSource = item.TypeIDSource, 
                                ShortTypeIDSource = item.ShortTypeIDSource
                            };
                            m_indexCollection.Add(treeViewItem);
                        }

                        foreach (var rootItem in structure.RootItems)
                        {
                            // The tooltip comes from the enclosing structure, so all root nodes of
                            // one structure share it.
                            HelpTreeViewItem treeViewParentItem = new HelpTreeViewItem { ToolTip = structure.HelpCategoryToolTip };

                            treeViewParentItem.Header = rootItem.NameSource;
                            // A missing attribute leaves the field at its string.Empty default, so
                            // Equals has a non-null target, and either branch yields the attribute
                            // value unchanged.
                            treeViewParentItem.ID = rootItem.ID.Equals(string.Empty) ? string.Empty : rootItem.ID;
                            treeViewParentItem.TypeIDSource = rootItem.TypeIDSource.Equals(string.Empty) ? string.Empty : rootItem.TypeIDSource;
                            treeViewParentItem.ShortTypeIDSource = rootItem.ShortTypeIDSource.Equals(string.Empty) ? string.Empty : rootItem.ShortTypeIDSource;

                            foreach (var item in rootItem.Items)
                            {
                                HelpTreeViewItem treeViewItem = new HelpTreeViewItem
                                {
                                    Header = item.ItemName, 
                                    ID = item.ID, 
                                    TypeIDSource = item.TypeIDSource, 
                                    ShortTypeIDSource = item.ShortTypeIDSource
                                };
                                treeViewParentItem.Items.Add(treeViewItem);
                            }

                            // Only one nested level is built: each child RootItem becomes a node
                            // whose Items are its leaves, and any RootItem inside that child is
                            // not read.
                            if (rootItem.RootItems.Count > 0)
                            {
                                foreach (var item in rootItem.RootItems)
                                {
                                    HelpTreeViewItem treeViewItem = new HelpTreeViewItem
                                    {
                                        Header = item.NameSource, 
                                        ID = item.ID.Equals(string.Empty) ? string.Empty : item.ID, 
                                        TypeIDSource = item.TypeIDSource.Equals(string.Empty) ? string.Empty : item.TypeIDSource, 
                                        ShortTypeIDSource = item.ShortTypeIDSource.Equals(string.Empty) ? string.Empty : item.ShortTypeIDSource
                                    };
                                    foreach (var inneritem in item.Items)
                                    {
                                        HelpTreeViewItem treeViewInnerItem = new HelpTreeViewItem
                                        {
                                            Header = inneritem.ItemName, 
                                            ID = inneritem.ID, 
                                            TypeIDSource = inneritem.TypeIDSource,
                                            ShortTypeIDSource = inneritem.ShortTypeIDSource
                                        };
                                        treeViewItem.Items.Add(treeViewInnerItem);
                                    }
                                    // Nested groups are added after the parent's plain leaves, so
                                    // the leaves are listed first under each node.
                                    treeViewParentItem.Items.Add(treeViewItem);
                                }
                            }

                            m_indexCollection.Add(treeViewParentItem);
                        }
                    }
                }

                stream.Close();
            }
        }

        /// <summary>
        /// Reads a compiled .resources stream from this assembly, sorts its entries by key, and
        /// writes them as String elements under a Resource root to NewXmlFile.xml in the current
        /// working directory.
        /// </summary>
        public static void SerializeNode(string path)
        {
            using (Stream stream = typeof(IndexBuilder).Assembly.GetManifestResourceStream(path))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(SerializeResource));
                SortedDictionary<string, string> originalReference = new SortedDictionary<string, string>();
                IResourceReader resources = new ResourceReader(stream);

                foreach (DictionaryEntry r in resources)
                {
                    // Each value is cast to string, so a resource of any other type throws
                    // InvalidCastException here.
                    originalReference.Add((string)r.Key, (string)r.Value);
                }

                SerializeResource sr = new SerializeResource();

                foreach (var res in originalReference)
                {
                    // Underscores become dots, so "HelpWindow_Title" is written as
                    // "HelpWindow.Title"; the output order follows the sort of the original
                    // underscore keys.
                    sr.ResourceDictionary.Add(new StringResource { Key = res.Key.Replace('_', '.'), Value = res.Value });
                }

                XmlWriterSettings settings = new XmlWriterSettings();

                settings.Indent = true;
                // Produces indented output with no XML declaration line.
                settings.OmitXmlDeclaration = true;

                XmlWriter w = XmlWriter.Create("NewXmlFile.xml", settings);

                serializer.Serialize(w, sr);
                w.Close();
                stream.Close();
            }
        }

        private static void UnknownAttributeFound(object sender, XmlAttributeEventArgs e)
        {
            XmlException x = new XmlException(
                $"The attribute {e.Attr.Name} was not found in the {e.ObjectBeingDeserialized} desirializer file.",
                new SerializationException(),
                e.LineNumber, e.LinePosition);
        }

        private static void UnknownNodeFound(object sender, XmlNodeEventArgs e)
        {
            XmlException x = new XmlException(
                $"The object {e.Name} of type <{e.NodeType}> was not found in the {e.ObjectBeingDeserialized} desirializer file.",
                new SerializationException(),
                e.LineNumber, e.LinePosition);
        }
    }
}
