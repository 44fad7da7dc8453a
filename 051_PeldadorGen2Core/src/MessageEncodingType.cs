namespace Peldador.Gen2.Core
{
    /// <summary>
    /// Text encoding used by a memory-mapped file link; None is the unset value.
    /// </summary>
    public enum MessageEncodingType
    {
        None,
        ASCII,
        UTF8
    }
}
