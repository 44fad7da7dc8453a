namespace Seldavex.MvvmTools.Interfaces
{
    /// <summary>
    /// Holds a value type by reference, so a callee can hand a value back after it returns.
    /// </summary>
    public class StructRef<T> where T : struct
    {
        public T Value { get; set; }
    }
}
