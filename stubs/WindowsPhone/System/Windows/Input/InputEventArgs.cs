// Stand-in for Silverlight's input events in System.Windows.Input (ICommand is .NET's own):
// GestureEventArgs, KeyEventArgs, Key, ManipulationStarted/CompletedEventArgs, MouseEventArgs
// and their delegates. The platform fills them in when it raises the events.
namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs
    {
    }

    public sealed class KeyEventArgs : RoutedEventArgs
    {
        public Key Key { get; internal set; }

        public bool Handled { get; set; }
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public enum Key
    {
        None,
        Enter
    }

    public sealed class ManipulationStartedEventArgs : RoutedEventArgs
    {
        public UIElement ManipulationContainer { get; set; }

        public Point ManipulationOrigin { get; internal set; }
    }

    public sealed class ManipulationCompletedEventArgs : RoutedEventArgs
    {
    }

    public class MouseEventArgs : RoutedEventArgs
    {
        private readonly Point position;

        internal MouseEventArgs(Point position)
        {
            this.position = position;
        }

        // No layout: every element is at the origin, so the position is the same for all.
        public Point GetPosition(UIElement relativeTo)
        {
            return position;
        }
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
}
