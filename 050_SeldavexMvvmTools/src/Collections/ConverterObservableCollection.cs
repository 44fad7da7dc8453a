using System;
using System.Linq;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Seldavex.MvvmTools.Collections
{
    /// <summary>
    /// The items of a source collection converted to <typeparamref name="TTarget"/>, in the
    /// source's order; it follows the source's changes. Read-only.
    /// </summary>
    public class ConverterObservableCollection<TSource, TTarget> : DerivedObservableCollection<TTarget>
    {
        private IObservableCollection<TSource> m_source;
        private readonly Func<TSource, TTarget> m_convert;
        private readonly bool m_disposeItems;

        public ConverterObservableCollection(IObservableCollection<TSource> source, Func<TSource, TTarget> convert)
            : base(new ObservableCollection<TTarget>())
        {
            m_convert = convert;
            // A null source (nothing to show yet) gives an empty collection.
            Follow(ref m_source, source);
        }

        /// <summary>With <paramref name="disposeItems"/>, converted items are disposed when they are made anew.</summary>
        public ConverterObservableCollection(IObservableCollection<TSource> source, Func<TSource, TTarget> convert, bool disposeItems)
            : this(source, convert)
        {
            m_disposeItems = disposeItems;
        }

        /// <summary>The source collection whose items are converted; a new one is followed instead.</summary>
        public IObservableCollection<TSource> BaseCollection
        {
            get => m_source;
            set => Follow(ref m_source, value);
        }

        protected override void OnSourceChanged() => Update();

        /// <summary>Converts the source's items anew.</summary>
        public void Update()
        {
            if (m_disposeItems)
                foreach (var item in m_items.OfType<IDisposable>().ToList())
                    item.Dispose();
            m_items.Clear();
            if (m_source == null)
                return;
            foreach (var item in m_source.ToList())
                m_items.Add(m_convert(item));
        }
    }
}
