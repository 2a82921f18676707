// Stand-in for Silverlight's System.Windows.Controls.ItemsControl and ItemContainerGenerator: its
// Items, which follow ItemsSource (and its collection changes) once that is set. A source with an
// indexer is read by index, and only where asked, as the phone's virtualizing lists read it. A row
// is built when it is asked for (ContainerFromIndex): a container whose content is the item, shown
// through the ItemTemplate. A built row stays in the element tree, under the list, and gets the
// new item when its item is replaced; rows from a changed index on are dropped, to be built again
// when asked. A tap on a row is the user's tap on that row (OnRowTapped).
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace System.Windows.Controls
{
    public class ItemsControl : Control
    {
        private IEnumerable itemsSource;

        // The rows built so far, by index.
        private readonly SortedDictionary<int, ContentControl> rows = new SortedDictionary<int, ContentControl>();

        public ItemsControl()
        {
            Items = new ItemCollection(this);
            ItemContainerGenerator = new ItemContainerGenerator(this);
        }

        public ItemCollection Items { get; private set; }

        public ItemContainerGenerator ItemContainerGenerator { get; private set; }

        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                INotifyCollectionChanged observable = itemsSource as INotifyCollectionChanged;
                if (observable != null) observable.CollectionChanged -= ItemsSourceChanged;
                itemsSource = value;
                observable = itemsSource as INotifyCollectionChanged;
                if (observable != null) observable.CollectionChanged += ItemsSourceChanged;
                RefreshItems();
                DropRows(0);
            }
        }

        public DataTemplate ItemTemplate { get; set; }

        internal override IEnumerable<UIElement> ChildElements
        {
            get
            {
                if (itemsSource != null) return rows.Values;
                var elements = new List<UIElement>();
                foreach (object item in Items)
                {
                    UIElement element = item as UIElement;
                    if (element != null) elements.Add(element);
                }
                return elements;
            }
        }

        // The row of the item at index, built now if it is not yet: an element item is its own row.
        internal DependencyObject ContainerFromIndex(int index)
        {
            if (index < 0 || index >= Items.Count) return null;
            ContentControl row;
            if (rows.TryGetValue(index, out row)) return row;
            object item = Items[index];
            if (itemsSource == null && item is UIElement) return (UIElement)item;
            row = new ContentControl { ContentTemplate = ItemTemplate, Content = item };
            row.Tap += (sender, e) => OnRowTapped(index);
            rows.Add(index, row);
            ReplaceChild(null, row);
            return row;
        }

        internal virtual void OnRowTapped(int index)
        {
        }

        private void ItemsSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RefreshItems();
            ContentControl row;
            if (e.Action == NotifyCollectionChangedAction.Replace && rows.TryGetValue(e.NewStartingIndex, out row))
            {
                row.Content = e.NewItems[0];
            }
            else if (e.Action != NotifyCollectionChangedAction.Replace)
            {
                int from = e.Action == NotifyCollectionChangedAction.Add ? e.NewStartingIndex : e.Action == NotifyCollectionChangedAction.Remove ? e.OldStartingIndex : 0;
                DropRows(Math.Max(from, 0));
            }
        }

        private void DropRows(int from)
        {
            var dropped = new List<int>();
            foreach (int index in rows.Keys) if (index >= from) dropped.Add(index);
            foreach (int index in dropped)
            {
                ReplaceChild(rows[index], null);
                rows.Remove(index);
            }
        }

        private void RefreshItems()
        {
            if (itemsSource == null)
            {
                Items = new ItemCollection(this);
                return;
            }
            var indexer = itemsSource.GetType().GetProperty("Item", new[] { typeof(int) });
            var count = itemsSource.GetType().GetProperty("Count");
            if (indexer != null && count != null)
            {
                Items = new ItemCollection(this, new IndexedView(itemsSource, indexer, count));
                return;
            }
            var items = new List<object>();
            foreach (object item in itemsSource) items.Add(item);
            Items = new ItemCollection(this, items.AsReadOnly());
        }

        // A read-only view of a source that is read by index.
        private sealed class IndexedView : IList<object>
        {
            private readonly object source;
            private readonly Reflection.PropertyInfo indexer, count;

            public IndexedView(object source, Reflection.PropertyInfo indexer, Reflection.PropertyInfo count)
            {
                this.source = source;
                this.indexer = indexer;
                this.count = count;
            }

            public object this[int index]
            {
                get { return indexer.GetValue(source, new object[] { index }); }
                set { throw new NotSupportedException(); }
            }

            public int Count
            {
                get { return (int)count.GetValue(source); }
            }

            public bool IsReadOnly
            {
                get { return true; }
            }

            public int IndexOf(object item)
            {
                for (int i = 0; i < Count; i++) if (Equals(this[i], item)) return i;
                return -1;
            }

            public bool Contains(object item)
            {
                return IndexOf(item) >= 0;
            }

            public void CopyTo(object[] array, int arrayIndex)
            {
                for (int i = 0; i < Count; i++) array[arrayIndex + i] = this[i];
            }

            public IEnumerator<object> GetEnumerator()
            {
                for (int i = 0; i < Count; i++) yield return this[i];
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            public void Add(object item) { throw new NotSupportedException(); }
            public void Insert(int index, object item) { throw new NotSupportedException(); }
            public bool Remove(object item) { throw new NotSupportedException(); }
            public void RemoveAt(int index) { throw new NotSupportedException(); }
            public void Clear() { throw new NotSupportedException(); }
        }
    }

    public sealed class ItemContainerGenerator
    {
        private readonly ItemsControl owner;

        internal ItemContainerGenerator(ItemsControl owner)
        {
            this.owner = owner;
        }

        public DependencyObject ContainerFromIndex(int index)
        {
            return owner.ContainerFromIndex(index);
        }
    }
}
