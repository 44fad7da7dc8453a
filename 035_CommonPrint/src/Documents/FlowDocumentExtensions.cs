/*
 * Copies a flow document by saving its whole content range into a memory stream as a XAML package,
 * then loading that stream into the range of a new, empty document.
 */
using System.IO;
using System.Windows;
using System.Windows.Documents;

namespace Common.Print.Documents
{
    public static class FlowDocumentExtensions
    {
        /// <summary>A copy of the document's content, formatting included</summary>
        public static FlowDocument DocClone(this FlowDocument document)
        {
            var clone = new FlowDocument();
            var range = new TextRange(document.ContentStart, document.ContentEnd);
            using (var stream = new MemoryStream())
            {
                range.Save(stream, DataFormats.XamlPackage);
                // Saving leaves the stream at its end, so it is rewound for the load to read the
                // package from the start.
                stream.Position = 0;
                new TextRange(clone.ContentStart, clone.ContentEnd).Load(stream, DataFormats.XamlPackage);
            }
            return clone;
        }
    }
}
