// Stand-in for Silverlight's System.Windows.Controls.ContentControl and UserControl: a control
// holding one piece of content, which becomes the child of the control when it is an element;
// other content is shown through the ContentTemplate, built for it with the content as its
// DataContext (a new template builds anew; new content only changes that DataContext).
using System.Collections.Generic;

namespace System.Windows.Controls
{
    public class ContentControl : Control
    {
        private object content;
        private DataTemplate contentTemplate;

        // The ContentTemplate's content, built for content that is not an element.
        private FrameworkElement built;

        public object Content
        {
            get { return content; }
            set
            {
                object oldContent = content;
                if (oldContent == value) return;
                ReplaceChild(oldContent, value);
                content = value;
                ShowContent(false);
                OnContentChanged(oldContent, value);
            }
        }

        public DataTemplate ContentTemplate
        {
            get { return contentTemplate; }
            set
            {
                if (contentTemplate == value) return;
                contentTemplate = value;
                ShowContent(true);
            }
        }

        internal override IEnumerable<UIElement> ChildElements
        {
            get
            {
                UIElement child = content as UIElement ?? built;
                if (child != null) yield return child;
            }
        }

        protected virtual void OnContentChanged(object oldContent, object newContent)
        {
        }

        private void ShowContent(bool newTemplate)
        {
            if (built != null && (newTemplate || content is UIElement))
            {
                ReplaceChild(built, null);
                built = null;
            }
            if (contentTemplate == null || content is UIElement) return;
            if (built != null)
            {
                built.DataContext = content;
                return;
            }
            built = (FrameworkElement)contentTemplate.LoadContent();
            built.DataContext = content;
            ReplaceChild(null, built);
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
