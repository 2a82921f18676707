// Stand-in for Silverlight's System.Windows.Controls.UIElementCollection (Panel.Children) and
// ItemCollection (ItemsControl.Items): lists that keep their elements' parent links.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace System.Windows.Controls
{
    public class UIElementCollection : OwnedCollection<UIElement>
    {
        internal UIElementCollection(UIElement owner)
            : base(owner, new List<UIElement>())
        {
        }
    }

    public sealed class ItemCollection : OwnedCollection<object>
    {
        internal ItemCollection(UIElement owner)
            : base(owner, new List<object>())
        {
        }

        // The items of an ItemsSource: data, read through the view.
        internal ItemCollection(UIElement owner, IList<object> view)
            : base(owner, view)
        {
        }
    }

    // A list whose elements have its owner as their parent.
    public abstract class OwnedCollection<T> : Collection<T>
    {
        private readonly UIElement owner;

        internal OwnedCollection(UIElement owner, IList<T> items)
            : base(items)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            owner.ReplaceChild(null, item);
        }

        protected override void SetItem(int index, T item)
        {
            owner.ReplaceChild(this[index], item);
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            owner.ReplaceChild(this[index], null);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (T item in this) owner.ReplaceChild(item, null);
            base.ClearItems();
        }
    }
}
