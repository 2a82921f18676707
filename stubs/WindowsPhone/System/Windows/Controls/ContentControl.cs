// Stand-in for Silverlight's System.Windows.Controls.ContentControl and UserControl: a control
// holding one piece of content, which becomes the child of the control when it is an element.
using System.Collections.Generic;

namespace System.Windows.Controls
{
    public class ContentControl : Control
    {
        private object content;

        public object Content
        {
            get { return content; }
            set
            {
                object oldContent = content;
                if (oldContent == value) return;
                ReplaceChild(oldContent, value);
                content = value;
                OnContentChanged(oldContent, value);
            }
        }

        public DataTemplate ContentTemplate { get; set; }

        internal override IEnumerable<UIElement> ChildElements
        {
            get
            {
                UIElement child = content as UIElement;
                if (child != null) yield return child;
            }
        }

        protected virtual void OnContentChanged(object oldContent, object newContent)
        {
        }
    }

    public class UserControl : Control
    {
        private UIElement content;

        protected internal UIElement Content
        {
            get { return content; }
            set
            {
                ReplaceChild(content, value);
                content = value;
            }
        }

        internal override IEnumerable<UIElement> ChildElements
        {
            get
            {
                if (content != null) yield return content;
            }
        }
    }
}
