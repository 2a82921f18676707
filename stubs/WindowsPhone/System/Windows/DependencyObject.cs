// Stand-in for Silverlight's System.Windows.DependencyObject: a store of dependency property
// values per object; an unset property reads its default, or the parent's value if it inherits.
// A real change also tells the XAML loader's bindings (ValueChanged).
using System.Collections.Generic;
using System.Windows.Threading;

namespace System.Windows
{
    public abstract class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public Dispatcher Dispatcher
        {
            get { return Dispatcher.UiDispatcher; }
        }

        // The object an inheriting property (DataContext) is read from when it is not set here.
        internal virtual DependencyObject InheritanceParent
        {
            get { return null; }
        }

        // Raised after a real change of a property set on this object (bindings listen to it).
        internal event Action<DependencyProperty> ValueChanged;

        public object GetValue(DependencyProperty dp)
        {
            if (dp == null) throw new ArgumentNullException("dp");
            object value;
            if (values.TryGetValue(dp, out value)) return value;
            if (dp.Inherits)
            {
                DependencyObject parent = InheritanceParent;
                if (parent != null) return parent.GetValue(dp);
            }
            return dp.DefaultValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            if (dp == null) throw new ArgumentNullException("dp");
            if (!dp.IsValidValue(value))
            {
                throw new ArgumentException(string.Format("{0} is not a valid value for {1} ({2}).", value ?? "null", dp.Name, dp.PropertyType));
            }
            object oldValue = GetValue(dp);
            values[dp] = value;
            if (!Equals(oldValue, value))
            {
                var e = new DependencyPropertyChangedEventArgs(value);
                if (dp.Metadata != null && dp.Metadata.PropertyChangedCallback != null)
                {
                    dp.Metadata.PropertyChangedCallback(this, e);
                }
                OnValueChanged(dp);
            }
        }

        internal bool HasLocalValue(DependencyProperty dp)
        {
            return values.ContainsKey(dp);
        }

        internal virtual void OnValueChanged(DependencyProperty dp)
        {
            Action<DependencyProperty> handler = ValueChanged;
            if (handler != null) handler(dp);
        }
    }
}
