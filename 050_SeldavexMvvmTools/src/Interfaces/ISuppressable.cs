namespace Seldavex.MvvmTools.Interfaces
{
    /// <summary>
    /// An object whose notifications can be held back.
    /// </summary>
    public interface ISuppressable
    {
    }
}
