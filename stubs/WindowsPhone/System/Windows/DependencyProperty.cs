// Stand-in for Silverlight's System.Windows.DependencyProperty, PropertyMetadata,
// PropertyChangedCallback and DependencyPropertyChangedEventArgs.
namespace System.Windows
{
    public sealed class DependencyProperty
    {
        private DependencyProperty(string name, Type propertyType, PropertyMetadata metadata, bool inherits)
        {
            Name = name;
            PropertyType = propertyType;
            Metadata = metadata;
            Inherits = inherits;
            // The metadata here carries no default, so the default is always default(T).
            DefaultValue = propertyType.IsValueType ? Activator.CreateInstance(propertyType) : null;
        }

        internal string Name { get; private set; }

        internal Type PropertyType { get; private set; }

        internal PropertyMetadata Metadata { get; private set; }

        internal object DefaultValue { get; private set; }

        internal bool Inherits { get; private set; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            if (name == null) throw new ArgumentNullException("name");
            if (propertyType == null) throw new ArgumentNullException("propertyType");
            if (ownerType == null) throw new ArgumentNullException("ownerType");
            // ownerType is only checked for null and not kept, unlike Silverlight, which registers
            // the property with its owner type.
            return new DependencyProperty(name, propertyType, typeMetadata, false);
        }

        // The stand-in's own inherited property (FrameworkElement.DataContext).
        internal static DependencyProperty RegisterInherited(string name, Type propertyType)
        {
            return new DependencyProperty(name, propertyType, null, true);
        }

        internal bool IsValidValue(object value)
        {
            if (value == null) return !PropertyType.IsValueType || Nullable.GetUnderlyingType(PropertyType) != null;
            return PropertyType.IsInstanceOfType(value);
        }
    }

    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class PropertyMetadata
    {
        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback)
        {
            PropertyChangedCallback = propertyChangedCallback;
        }

        internal PropertyChangedCallback PropertyChangedCallback { get; private set; }
    }

    public class DependencyPropertyChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Only NewValue is given here; Silverlight's arguments also carry OldValue and Property.
        /// </summary>
        internal DependencyPropertyChangedEventArgs(object newValue)
        {
            NewValue = newValue;
        }

        public object NewValue { get; private set; }
    }
}
