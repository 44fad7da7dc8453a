namespace Seldavex.MvvmTools.Collections
{
    /// <summary>
    /// The items of a source collection seen as <typeparamref name="TTarget"/> (a base or derived
    /// type of theirs), in the source's order; it follows the source's changes. Read-only.
    /// </summary>
    public class CastObservableCollection<TSource, TTarget> : ConverterObservableCollection<TSource, TTarget>
    {
        public CastObservableCollection(Interfaces.IObservableCollection<TSource> source)
            : base(source, item => (TTarget)(object)item)
        {
        }
    }
}
