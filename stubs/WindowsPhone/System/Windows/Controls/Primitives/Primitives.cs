// Stand-in for Silverlight's System.Windows.Controls.Primitives.ButtonBase, ToggleButton (IsChecked
// a dependency property) and RangeBase.
using System.Windows.Input;

namespace System.Windows.Controls.Primitives
{
    public abstract class ButtonBase : ContentControl
    {
        public ICommand Command { get; set; }

        public event RoutedEventHandler Click;

        internal void RaiseClick(object originalSource)
        {
            RoutedEventHandler click = Click;
            if (click != null) click(this, new RoutedEventArgs { OriginalSource = originalSource });
            if (Command != null && Command.CanExecute(null)) Command.Execute(null);
        }
    }

    public class ToggleButton : ButtonBase
    {
        // A dependency property so that a two-way binding sees it change.
        private static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleButton), null);

        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }
    }

    public abstract class RangeBase : Control
    {
        public double Minimum { get; set; }

        public double Maximum { get; set; }

        public double Value { get; set; }
    }
}
