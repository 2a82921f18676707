// Stand-in extras (no phone API): the user's touch and mouse on an element, for the tests and the
// host. RaiseTap is a tap as the phone reports it: ManipulationStarted, ManipulationCompleted and
// Tap, each routed from the touched element up through the elements that hold it, with the touched
// element as OriginalSource; the first button on the way is clicked. RaiseMouseDrag is a finger
// moved over the element: MouseEnter at the first point, MouseMove at each point, MouseLeave at
// the last.
using System.Windows.Input;

namespace System.Windows
{
    public abstract partial class UIElement
    {
        public void RaiseTap(Point origin = default(Point))
        {
            var started = new ManipulationStartedEventArgs { OriginalSource = this, ManipulationOrigin = origin };
            for (UIElement element = this; element != null; element = element.Parent)
            {
                EventHandler<ManipulationStartedEventArgs> handler = element.ManipulationStarted;
                if (handler != null) handler(element, started);
            }
            var completed = new ManipulationCompletedEventArgs { OriginalSource = this };
            for (UIElement element = this; element != null; element = element.Parent)
            {
                EventHandler<ManipulationCompletedEventArgs> handler = element.ManipulationCompleted;
                if (handler != null) handler(element, completed);
            }
            var tap = new GestureEventArgs { OriginalSource = this };
            Controls.Primitives.ButtonBase button = null;
            for (UIElement element = this; element != null; element = element.Parent)
            {
                EventHandler<GestureEventArgs> handler = element.Tap;
                if (handler != null) handler(element, tap);
                if (button == null) button = element as Controls.Primitives.ButtonBase;
            }
            if (button != null) button.RaiseClick();
        }

        public void RaiseMouseDrag(params Point[] points)
        {
            if (points == null || points.Length == 0) throw new ArgumentException("A drag needs at least one point.", "points");
            MouseEventHandler enter = MouseEnter;
            if (enter != null) enter(this, new MouseEventArgs(points[0]) { OriginalSource = this });
            foreach (Point point in points)
            {
                MouseEventHandler move = MouseMove;
                if (move != null) move(this, new MouseEventArgs(point) { OriginalSource = this });
            }
            MouseEventHandler leave = MouseLeave;
            if (leave != null) leave(this, new MouseEventArgs(points[points.Length - 1]) { OriginalSource = this });
        }
    }
}
