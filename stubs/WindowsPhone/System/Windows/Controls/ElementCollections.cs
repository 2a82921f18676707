// Stand-in for Silverlight's System.Windows.Controls.UIElementCollection (Panel.Children) and
// ItemCollection (ItemsControl.Items): lists that keep their elements' parent links.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace System.Windows.Controls
{
    public class UIElementCollection : Collection<UIElement>
    {
        private readonly UIElement owner;

        internal UIElementCollection(UIElement owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            owner.ReplaceChild(null, item);
        }

        protected override void SetItem(int index, UIElement item)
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
            foreach (UIElement item in this) owner.ReplaceChild(item, null);
            base.ClearItems();
        }
    }

    public sealed class ItemCollection : Collection<object>
    {
        private readonly UIElement owner;

        internal ItemCollection(UIElement owner)
        {
            this.owner = owner;
        }

        // The items of an ItemsSource: data, read through the view.
        internal ItemCollection(UIElement owner, IList<object> view)
            : base(view)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, object item)
        {
            base.InsertItem(index, item);
            owner.ReplaceChild(null, item);
        }

        protected override void SetItem(int index, object item)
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
            foreach (object item in this) owner.ReplaceChild(item, null);
            base.ClearItems();
        }
    }
}
