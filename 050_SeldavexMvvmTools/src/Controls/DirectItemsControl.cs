/*
 * Creates one element per ItemsSource item from DataTemplate and holds the elements as children of
 * this Canvas, following collection change notifications. m_map ties each item to its element so
 * removals and replacements can find it again, while Move, Reset, a new template or a new
 * ItemsSource rebuild everything through Init. Init does nothing until OnVisualParentChanged has
 * found a Panel parent, so items appear only once the control sits inside a Panel. Notifications
 * raised on another thread are passed to the control's dispatcher before children are touched.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace Seldavex.MvvmTools.Controls
{
    /// <summary>
    /// Improved MyItemsControl.
    /// </summary>
    public class DirectItemsControl : Canvas
    {
        /// <summary>
        /// Items are dictionary keys, so an item equal to one already mapped makes Add throw
        /// ArgumentException, and removal finds elements by item equality.
        /// </summary>
        private readonly Dictionary<object, FrameworkElement> m_map = new Dictionary<object, FrameworkElement>();

        /// <summary>
        /// Updated on each visual parent change; while it is null, Init leaves the control empty.
        /// </summary>
        private Panel m_parentPanel;

        /// <summary>
        /// Creates improved MyItemsControl.
        /// </summary>
        public DirectItemsControl()
        {
            HorizontalAlignment = HorizontalAlignment.Stretch;
            VerticalAlignment = VerticalAlignment.Stretch;
        }


        /// <summary>Identifies the <see cref="ItemsSource"/> dependency property.</summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(DirectItemsControl),
                new FrameworkPropertyMetadata(null, OnItemSourcePropertyChangedCallback));

        /// <summary>
        /// The subscription moves from the old collection to the new one before rebuilding; a
        /// source without INotifyCollectionChanged is shown as it is at this moment only.
        /// </summary>
        private static void OnItemSourcePropertyChangedCallback(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs args)
        {
            if (!(dependencyObject is DirectItemsControl directItemsControl)) return;

            if (args.OldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= directItemsControl.OnCollectionChanged;

            if (args.NewValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += directItemsControl.OnCollectionChanged;

            directItemsControl.Init();
        }

        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        /// <summary>
        /// The collection used to generate the content of the <see cref="T:System.Windows.Controls.ItemsControl"/>.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        /// <summary>
        /// New elements are appended at the end of Children whatever the item's index in the
        /// collection.
        /// </summary>
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Dispatcher.Invoke reruns this method on the UI thread and blocks the raising thread
            // until it has finished.
            if (!Dispatcher.CheckAccess())
                Dispatcher.Invoke(() =>
                {
                    OnCollectionChanged(sender, e);
                });
            else
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        // With a null template, or a template whose root is not a
                        // FrameworkElement, the item gets no element and later removals of it are
                        // ignored.
                        foreach (var item in e.NewItems)
                            if (m_dataTemplate?.LoadContent() is FrameworkElement newElement)
                            {
                                newElement.DataContext = item;
                                Children.Add(newElement);
                                m_map.Add(item, newElement);
                            }

                        break;

                    case NotifyCollectionChangedAction.Remove:
                        foreach (var item in e.OldItems)
                            if (m_map.TryGetValue(item, out var oldElement))
                            {
                                Children.Remove(oldElement);
                                m_map.Remove(item);
                            }

                        break;

                    // Handled as removal of the old items followed by appends for the new ones, so
                    // replacements land at the end of Children.
                    case NotifyCollectionChangedAction.Replace:
                        foreach (var item in e.OldItems)
                            if (m_map.TryGetValue(item, out var oldElement))
                            {
                                Children.Remove(oldElement);
                                m_map.Remove(item);
                            }

                        foreach (var item in e.NewItems)
                            if (m_dataTemplate?.LoadContent() is FrameworkElement newElement)
                            {
                                newElement.DataContext = item;
                                Children.Add(newElement);
                                m_map.Add(item, newElement);
                            }

                        break;

                    // Moves are not applied in place; all elements are recreated from ItemsSource.
                    case NotifyCollectionChangedAction.Move:
                        Init();
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        Init();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
        }

        /// <summary>
        /// Backing field for DataTemplate; every set rebuilds the children, even when the same
        /// template is assigned again.
        /// </summary>
        private DataTemplate m_dataTemplate;

        /// <summary>
        /// The data for each item in the list will be templated using this DataTemplate
        /// </summary>
        public DataTemplate DataTemplate
        {
            get => m_dataTemplate;
            set
            {
                m_dataTemplate = value;
                Init();
            }
        }


        #region private
        /// <summary>
        /// Clears this instance.
        /// </summary>
        private void Clear()
        {
            // If clearing Children throws, the map is still emptied and the Children clear is
            // queued on the dispatcher with BeginInvoke.
            try
            {
                Children.Clear();
                m_map.Clear();
            }
            catch (Exception)
            {
                m_map.Clear();
                Dispatcher.BeginInvoke(new Action(() => { Children.Clear(); }));
            }
        }

        /// <summary>
        /// Inits this instance.
        /// </summary>
        private void Init()
        {
            if (m_parentPanel == null)
                return;

            Clear();

            // With no source or no template the control stays empty after the clear.
            if (ItemsSource?.GetEnumerator() == null || m_dataTemplate == null)
                return;

            // All elements are created and mapped first, then added to Children in a second pass.
            foreach (var item in ItemsSource)
                if (m_dataTemplate.LoadContent() is FrameworkElement newElement)
                {
                    newElement.DataContext = item;
                    m_map.Add(item, newElement);
                }

            // If adding to Children throws, the whole add pass is queued on the dispatcher with
            // BeginInvoke.
            try
            {
                foreach (var value in m_map.Values) Children.Add(value);
            }
            catch (Exception)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    foreach (var value in m_map.Values) Children.Add(value);
                }));
            }
        }

        /// <inheritdoc />
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            // Children are removed before the base call and the new parent is read afterwards; a
            // parent that is not a Panel leaves m_parentPanel null and the control empty.
            Clear();
            base.OnVisualParentChanged(oldParent);
            m_parentPanel = VisualParent as Panel;
            Init();
        }
        #endregion
    }
}
