// Test stand-in (see the project file): the names of WPF's document types that the journal's data
// class reaches, so that it loads under Mono. The tests only use the journal's bytes; the document
// holds nothing.
namespace System.Windows.Documents
{
    public class FlowDocument
    {
        public BlockCollection Blocks { get; } = new BlockCollection();
    }

    public class Block
    {
    }

    public class TextElementCollection<T>
    {
        public void Clear()
        {
        }
    }

    public class BlockCollection : TextElementCollection<Block>
    {
    }
}
