// Stand-in extra (no phone API): a key the user presses on the element that has the focus, for
// the tests and the host. RaiseKeyUp raises KeyUp on the element with that key, then on the
// elements that hold it, until a handler marks it handled.
using System.Windows.Input;

namespace System.Windows
{
    public abstract partial class UIElement
    {
        public void RaiseKeyUp(Key key)
        {
            var args = new KeyEventArgs { Key = key, OriginalSource = this };
            for (UIElement element = this; element != null && !args.Handled; element = element.Parent)
            {
                KeyEventHandler handler = element.KeyUp;
                if (handler != null) handler(element, args);
            }
        }
    }
}
