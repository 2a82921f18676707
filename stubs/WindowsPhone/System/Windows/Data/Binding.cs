// Stand-in for Silverlight's data binding ({Binding Path, Mode=TwoWay, Converter=...,
// ConverterParameter=..., Source=...} in XAML): one binding of one target property to a dotted
// path read from the inherited DataContext (or from the Source, when one is given), updated
// when that changes or when an object on the path raises PropertyChanged (or changes a dependency
// property of that name), and written back to the source when a two-way target changes. A path
// that cannot be read, or a value that does not fit the target (a bool for a Visibility, say,
// with no converter), leaves the target as it was (no exception), as on the phone.
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Markup;

namespace System.Windows.Data
{
    internal sealed class Binding
    {
        private readonly object target;
        private readonly PropertyInfo targetProperty;
        private readonly FrameworkElement context;
        private readonly string[] path;
        private readonly IValueConverter converter;
        private readonly object parameter;
        private readonly object source;
        private readonly List<Action> unsubscribes = new List<Action>();
        private bool updating;
        private bool applied;
        private object lastValue;
        private object valueBefore;

        // context: the element whose DataContext is the source (the target itself, or the
        // nearest element above it in the markup).
        internal Binding(object target, PropertyInfo targetProperty, FrameworkElement context, string path, bool twoWay, IValueConverter converter, object parameter, object source)
        {
            this.target = target;
            this.targetProperty = targetProperty;
            this.context = context;
            this.path = path.Length == 0 ? new string[0] : path.Split('.');
            this.converter = converter;
            this.parameter = parameter;
            this.source = source;
            context.DataContextChanged += (sender, e) => Refresh();
            if (twoWay)
            {
                DependencyObject targetObject = target as DependencyObject;
                DependencyProperty dp = XamlLoader.FindDependencyProperty(target.GetType(), targetProperty.Name);
                if (targetObject == null || dp == null)
                {
                    throw new NotSupportedException("A two-way binding needs a dependency property: " + target.GetType().Name + "." + targetProperty.Name + ".");
                }
                targetObject.ValueChanged += changed =>
                {
                    if (changed == dp) WriteBack();
                };
            }
            Refresh();
        }

        // Reads the path again (watching every object on it) and sets the target.
        private void Refresh()
        {
            foreach (Action unsubscribe in unsubscribes) unsubscribe();
            unsubscribes.Clear();
            object value = Source;
            bool resolved = value != null;
            for (int i = 0; i < path.Length && resolved; i++)
            {
                Watch(value, path[i]);
                PropertyInfo property = XamlLoader.FindProperty(value.GetType(), path[i], false);
                if (property == null || property.GetGetMethod() == null)
                {
                    resolved = false;
                    break;
                }
                try
                {
                    value = property.GetValue(value);
                }
                catch (TargetInvocationException)
                {
                    // A getter that throws fails the binding quietly, as on the phone.
                    resolved = false;
                    break;
                }
                if (value == null && i < path.Length - 1) resolved = false;
            }
            if (resolved)
            {
                SetTarget(value);
            }
            else if (applied)
            {
                // The path no longer leads anywhere: the target gets back its value from before.
                applied = false;
                Update(() => targetProperty.SetValue(target, valueBefore));
            }
        }

        private void Watch(object source, string name)
        {
            INotifyPropertyChanged notifying = source as INotifyPropertyChanged;
            if (notifying != null)
            {
                PropertyChangedEventHandler handler = (sender, e) =>
                {
                    if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name) Refresh();
                };
                notifying.PropertyChanged += handler;
                unsubscribes.Add(() => notifying.PropertyChanged -= handler);
            }
            DependencyObject dependencyObject = source as DependencyObject;
            if (dependencyObject != null)
            {
                Action<DependencyProperty> handler = dp =>
                {
                    if (dp.Name == name) Refresh();
                };
                dependencyObject.ValueChanged += handler;
                unsubscribes.Add(() => dependencyObject.ValueChanged -= handler);
            }
        }

        private void SetTarget(object value)
        {
            if (applied && Equals(value, lastValue)) return;
            object converted = value;
            if (converter != null) converted = converter.Convert(value, targetProperty.PropertyType, parameter, CultureInfo.CurrentCulture);
            if (!XamlLoader.TryConvert(converted, targetProperty.PropertyType, out converted)) return;
            if (!applied) valueBefore = targetProperty.GetValue(target);
            applied = true;
            lastValue = value;
            Update(() => targetProperty.SetValue(target, converted));
        }

        // Target -> source, for a two-way binding whose target changed from outside.
        private void WriteBack()
        {
            if (updating || path.Length == 0) return;
            object owner = Source;
            for (int i = 0; i < path.Length - 1 && owner != null; i++)
            {
                PropertyInfo step = XamlLoader.FindProperty(owner.GetType(), path[i], false);
                owner = step != null && step.GetGetMethod() != null ? step.GetValue(owner) : null;
            }
            if (owner == null) return;
            PropertyInfo property = XamlLoader.FindProperty(owner.GetType(), path[path.Length - 1], false);
            if (property == null || property.GetSetMethod() == null) return;
            object value = targetProperty.GetValue(target);
            if (converter != null) value = converter.ConvertBack(value, property.PropertyType, parameter, CultureInfo.CurrentCulture);
            object converted;
            if (!XamlLoader.TryConvert(value, property.PropertyType, out converted)) return;
            lastValue = converted;
            Update(() => property.SetValue(owner, converted));
        }

        private object Source
        {
            get { return source ?? context.DataContext; }
        }

        private void Update(Action action)
        {
            bool wasUpdating = updating;
            updating = true;
            try
            {
                action();
            }
            catch (TargetInvocationException e)
            {
                // The target's or the source's own exception, not reflection's wrapper.
                ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
            }
            finally
            {
                updating = wasUpdating;
            }
        }
    }
}
