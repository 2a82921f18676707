// Stand-in for the Windows Phone toolkit's Microsoft.Phone.Controls.PerformanceProgressBar,
// ToggleSwitch (IsChecked a dependency property; Header), TransitionService and NavigationInTransition.
// Every element has its own navigation-in transition; the frame ends it (EndTransition) when it
// shows the page.
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    public class PerformanceProgressBar : Control
    {
        public bool IsIndeterminate { get; set; }
    }

    public class ToggleSwitch : ContentControl
    {
        public object Header { get; set; }

        // A dependency property so that a two-way binding sees it change.
        private static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleSwitch), null);

        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }
    }

    public static class TransitionService
    {
        private static readonly DependencyProperty NavigationInTransitionProperty =
            DependencyProperty.Register("NavigationInTransition", typeof(NavigationInTransition), typeof(TransitionService), null);

        public static NavigationInTransition GetNavigationInTransition(UIElement element)
        {
            NavigationInTransition transition = (NavigationInTransition)element.GetValue(NavigationInTransitionProperty);
            if (transition == null)
            {
                transition = new NavigationInTransition();
                element.SetValue(NavigationInTransitionProperty, transition);
            }
            return transition;
        }
    }

    public class NavigationInTransition
    {
        internal NavigationInTransition()
        {
        }

        public event RoutedEventHandler EndTransition;

        internal void RaiseEndTransition()
        {
            RoutedEventHandler handler = EndTransition;
            if (handler != null) handler(this, new RoutedEventArgs { OriginalSource = this });
        }
    }
}
