// Stand-in for Silverlight's System.Windows.Media.Animation.Timeline, Storyboard and
// DoubleAnimation. Nothing is drawn here, so a storyboard has nothing to run: Begin ends it at
// once and raises Completed; the animated values are not applied.
using System.Collections.ObjectModel;

namespace System.Windows.Media.Animation
{
    public abstract class Timeline : DependencyObject
    {
        public Duration Duration { get; set; }

        public event EventHandler Completed;

        internal void RaiseCompleted()
        {
            EventHandler handler = Completed;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }

    public sealed class Storyboard : Timeline
    {
        private static readonly DependencyProperty TargetNameProperty =
            DependencyProperty.Register("TargetName", typeof(string), typeof(Storyboard), null);

        private static readonly DependencyProperty TargetPropertyProperty =
            DependencyProperty.Register("TargetProperty", typeof(PropertyPath), typeof(Storyboard), null);

        public Storyboard()
        {
            Children = new Collection<Timeline>();
        }

        public Collection<Timeline> Children { get; private set; }

        public static void SetTargetName(Timeline element, string name)
        {
            element.SetValue(TargetNameProperty, name);
        }

        public static void SetTargetProperty(Timeline element, PropertyPath path)
        {
            element.SetValue(TargetPropertyProperty, path);
        }

        public void Begin()
        {
            RaiseCompleted();
        }

        /// <summary>
        /// Empty here, so the animated values are left as they are, unlike Silverlight's Stop,
        /// which halts the storyboard and returns the animated properties to their base values.
        /// </summary>
        public void Stop()
        {
        }
    }

    public sealed class DoubleAnimation : Timeline
    {
        public double? From { get; set; }

        public double? To { get; set; }
    }
}
