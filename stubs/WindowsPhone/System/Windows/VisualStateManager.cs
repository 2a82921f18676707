// Stand-in for Silverlight's System.Windows.VisualStateManager, VisualStateGroup and VisualState:
// the groups a control's root element declares, and going to one of their states.
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace System.Windows
{
    public static class VisualStateManager
    {
        private static readonly DependencyProperty VisualStateGroupsProperty =
            DependencyProperty.Register("VisualStateGroups", typeof(IList), typeof(VisualStateManager), null);

        public static IList GetVisualStateGroups(FrameworkElement obj)
        {
            IList groups = (IList)obj.GetValue(VisualStateGroupsProperty);
            if (groups == null)
            {
                groups = new List<VisualStateGroup>();
                obj.SetValue(VisualStateGroupsProperty, groups);
            }
            return groups;
        }

        // The states are declared on the root element of the control's content; going to one
        // begins its storyboard.
        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            // In this stub only a UserControl's Content is searched, useTransitions is ignored and
            // the group's current storyboard is not stopped; Silverlight also searches a templated
            // control's template root and runs transitions.
            UserControl userControl = control as UserControl;
            FrameworkElement root = userControl != null ? userControl.Content as FrameworkElement : null;
            if (root == null) return false;
            foreach (VisualStateGroup group in GetVisualStateGroups(root))
            {
                foreach (VisualState state in group.States)
                {
                    if (state.Name != stateName) continue;
                    if (state.Storyboard != null) state.Storyboard.Begin();
                    return true;
                }
            }
            return false;
        }
    }

    public class VisualStateGroup : DependencyObject
    {
        public VisualStateGroup()
        {
            States = new List<VisualState>();
        }

        public string Name { get; internal set; }

        public IList States { get; private set; }
    }

    public sealed class VisualState : DependencyObject
    {
        public string Name { get; internal set; }

        public Storyboard Storyboard { get; set; }
    }
}
