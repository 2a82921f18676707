// Stand-in for Silverlight's System.Windows.Controls.Panel, Grid (with RowDefinition,
// ColumnDefinition and the attached Grid.Row/Grid.Column, kept as values), StackPanel (with
// Orientation), Canvas and Border.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public abstract class Panel : FrameworkElement
    {
        protected Panel()
        {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; private set; }

        internal override IEnumerable<UIElement> ChildElements
        {
            get { return Children; }
        }
    }

    /// <summary>
    /// This stub only stores the rows, columns and cell values; unlike Silverlight's Grid, nothing
    /// measures or arranges children by them.
    /// </summary>
    public class Grid : Panel
    {
        /// <summary>
        /// These fields are private in this stub, while Silverlight exposes Grid.RowProperty and
        /// Grid.ColumnProperty publicly, together with Grid.GetRow and Grid.GetColumn.
        /// </summary>
        private static readonly DependencyProperty RowProperty =
            DependencyProperty.Register("Row", typeof(int), typeof(Grid), null);

        private static readonly DependencyProperty ColumnProperty =
            DependencyProperty.Register("Column", typeof(int), typeof(Grid), null);

        public Grid()
        {
            RowDefinitions = new Collection<RowDefinition>();
            ColumnDefinitions = new Collection<ColumnDefinition>();
        }

        public Collection<RowDefinition> RowDefinitions { get; private set; }

        public Collection<ColumnDefinition> ColumnDefinitions { get; private set; }

        public static void SetRow(FrameworkElement element, int value)
        {
            element.SetValue(RowProperty, value);
        }

        public static void SetColumn(FrameworkElement element, int value)
        {
            element.SetValue(ColumnProperty, value);
        }
    }

    public sealed class RowDefinition : DependencyObject
    {
        public GridLength Height { get; set; }
    }

    public sealed class ColumnDefinition : DependencyObject
    {
        public GridLength Width { get; set; }
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public enum Orientation
    {
        Vertical,
        Horizontal
    }

    public class Canvas : Panel
    {
    }

    public sealed class Border : FrameworkElement
    {
        private UIElement child;

        public Brush Background { get; set; }

        public UIElement Child
        {
            get { return child; }
            set
            {
                ReplaceChild(child, value);
                child = value;
            }
        }

        internal override IEnumerable<UIElement> ChildElements
        {
            get
            {
                if (child != null) yield return child;
            }
        }
    }
}
