// Stand-in for Silverlight's System.Windows.Controls.Primitives.ButtonBase, ToggleButton and
// RangeBase.
using System.Windows.Input;

namespace System.Windows.Controls.Primitives
{
    public abstract class ButtonBase : ContentControl
    {
        public ICommand Command { get; set; }

        public event RoutedEventHandler Click;
    }

    public class ToggleButton : ButtonBase
    {
        public bool? IsChecked { get; set; }
    }

    public abstract class RangeBase : Control
    {
        public double Minimum { get; set; }

        public double Maximum { get; set; }

        public double Value { get; set; }
    }
}
