// Stand-in for Silverlight's System.Windows.Controls.Control: background, tab stop and focus
// (one focused control at a time; moving the focus raises LostFocus and GotFocus).
using System.Windows.Media;

namespace System.Windows.Controls
{
    public abstract class Control : FrameworkElement
    {
        private static Control focused;

        public Brush Background { get; set; }

        public bool IsTabStop { get; set; }

        public bool Focus()
        {
            if (focused == this) return true;
            Control previous = focused;
            focused = this;
            if (previous != null) previous.RaiseLostFocus();
            RaiseGotFocus();
            return true;
        }
    }
}
