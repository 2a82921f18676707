// Stand-in for Silverlight's System.Windows.Controls.ItemsControl: its Items, which follow
// ItemsSource (and its collection changes) once that is set. A source with an indexer is read by
// index, and only where asked, as the phone's virtualizing lists read it.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace System.Windows.Controls
{
    public class ItemsControl : Control
    {
        private IEnumerable itemsSource;

        public ItemsControl()
        {
            Items = new ItemCollection(this);
        }

        public ItemCollection Items { get; private set; }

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
            }
        }

        public DataTemplate ItemTemplate { get; set; }

        internal override IEnumerable<UIElement> ChildElements
        {
            get
            {
                if (itemsSource != null) yield break;
                foreach (object item in Items)
                {
                    UIElement element = item as UIElement;
                    if (element != null) yield return element;
                }
            }
        }

        private void ItemsSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RefreshItems();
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
}
