// Stand-in for Silverlight's System.Windows.Controls.ItemsControl: its Items, which follow
// ItemsSource (and its collection changes) once that is set.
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
            Items.Clear();
            if (itemsSource == null) return;
            foreach (object item in itemsSource) Items.Add(item);
        }
    }
}
