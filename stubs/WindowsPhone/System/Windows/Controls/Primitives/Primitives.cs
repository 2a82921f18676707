// Stand-in for Silverlight's System.Windows.Controls.Primitives.ButtonBase, ToggleButton (IsChecked
// a dependency property) and RangeBase. RaiseClick is the user's tap on a button.
using System.Windows.Input;

namespace System.Windows.Controls.Primitives
{
    public abstract class ButtonBase : ContentControl
    {
        public ICommand Command { get; set; }

        public event RoutedEventHandler Click;

        // Stand-in extra: the user taps the button: Click, then the Command if it can execute.
        public void RaiseClick()
        {
            OnClick();
        }

        protected virtual void OnClick()
        {
            RoutedEventHandler handler = Click;
            if (handler != null) handler(this, new RoutedEventArgs { OriginalSource = this });
            ICommand command = Command;
            if (command != null && command.CanExecute(null)) command.Execute(null);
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
