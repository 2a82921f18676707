// Stand-in for Silverlight's simple controls in System.Windows.Controls: Button,
// HyperlinkButton (a tap goes to its NavigateUri: in the browser when its TargetName is
// "_blank", else in the frame of the page that holds the link), CheckBox, Slider, TextBlock, TextBox (Text a
// dependency property, cut at MaxLength), Image and ScrollViewer (values stored, nothing drawn).
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public class Button : ButtonBase
    {
    }

    public class HyperlinkButton : ButtonBase
    {
        public Uri NavigateUri { get; set; }

        public string TargetName { get; set; }

        protected override void OnClick()
        {
            base.OnClick();
            if (NavigateUri == null) return;
            if (TargetName == "_blank")
            {
                new Microsoft.Phone.Tasks.WebBrowserTask { Uri = NavigateUri }.Show();
                return;
            }
            for (UIElement element = this; element != null; element = element.Parent)
            {
                Page page = element as Page;
                if (page != null && page.NavigationService != null)
                {
                    page.NavigationService.Navigate(NavigateUri);
                    return;
                }
            }
        }
    }

    public class CheckBox : ToggleButton
    {
    }

    public class Slider : RangeBase
    {
    }

    public sealed class TextBlock : FrameworkElement
    {
        public TextBlock()
        {
            Text = string.Empty;
        }

        public string Text { get; set; }

        public Brush Foreground { get; set; }

        public TextWrapping TextWrapping { get; set; }

        public TextTrimming TextTrimming { get; set; }
    }

    public class TextBox : Control
    {
        // A dependency property so that a two-way binding sees it change.
        private static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TextBox), null);

        public TextBox()
        {
            Text = string.Empty;
        }

        // What is typed past it is cut (typing is setting Text here).
        public int MaxLength { get; set; }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, MaxLength > 0 && value != null && value.Length > MaxLength ? value.Substring(0, MaxLength) : value); }
        }
    }

    public sealed class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }

        public Stretch Stretch { get; set; }
    }

    public sealed class ScrollViewer : ContentControl
    {
        public double VerticalOffset { get; private set; }

        // No layout, so the offset is only kept (not limited by the content's height).
        public void ScrollToVerticalOffset(double offset)
        {
            VerticalOffset = Math.Max(0, offset);
        }
    }
}
