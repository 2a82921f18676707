// Stand-in for Silverlight's XAML loader (Application.LoadComponent): reads an embedded .xaml and
// builds its element tree on the component, which is the root element. Element types come from
// the xmlns (the presentation namespace or clr-namespace, looked up in the loaded assemblies),
// attribute values are converted to the property's type, property elements, content, attached
// properties (their Set methods), events (wired to the component's methods), x:Name (the root's
// name scope), x:Key, {StaticResource} and {Binding} are handled. DataTemplate markup is kept with
// the resources it can see, and built on each DataTemplate.LoadContent (LoadTemplate), in a name
// scope of its own. Only what the project's XAML uses. XamlParseException stands in for Silverlight's.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    /// <summary>
    /// Has no LineNumber or LinePosition properties and no public constructors, unlike
    /// Silverlight's XamlParseException; the file, line and column go into the message text instead
    /// (see Fill).
    /// </summary>
    public class XamlParseException : Exception
    {
        internal XamlParseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    internal sealed class XamlLoader
    {
        private const string PresentationNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private const string ClrNamespacePrefix = "clr-namespace:";
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        // Where the presentation namespace's types live in the stand-in.
        private static readonly string[] PresentationClrNamespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Media",
            "System.Windows.Media.Animation", "System.Windows.Media.Imaging", "System.Windows.Shapes"
        };

        // The content property of a type is the first of these it has.
        private static readonly string[] ContentPropertyNames = { "Content", "Children", "Items", "Child", "Setters", "States", "Storyboard" };

        private static readonly Dictionary<XName, Type> Types = new Dictionary<XName, Type>();

        private readonly object root;
        private readonly string file;

        // The objects being built, outermost first (for resources and the binding's element).
        private readonly List<object> ancestors = new List<object>();

        // A template's: the resources it could see where it was written, from the inside out.
        private List<ResourceDictionary> scope = new List<ResourceDictionary>();

        private XamlLoader(object root, string file)
        {
            this.root = root;
            this.file = file;
        }

        // resourceLocator: "/<Assembly>;component/<path>.xaml", the path being the resource name.
        internal static void Load(object component, Uri resourceLocator)
        {
            string location = resourceLocator.OriginalString;
            if (!location.StartsWith("/", StringComparison.Ordinal) || location.IndexOf(";component/", StringComparison.Ordinal) < 0)
            {
                throw new ArgumentException("Not a component URI: " + location, "resourceLocator");
            }
            string path;
            Assembly assembly = ComponentAssembly(location, null, out path);
            XDocument document;
            using (Stream stream = assembly.GetManifestResourceStream(path))
            {
                if (stream == null) throw new IOException("No resource " + path + " in " + assembly.GetName().Name + ".");
                document = XDocument.Load(stream, LoadOptions.SetLineInfo);
            }
            new XamlLoader(component, path).Fill(component, document.Root);
        }

        // A new element tree from the template's markup; its names go in its root's name scope.
        internal static DependencyObject LoadTemplate(DataTemplate template)
        {
            return (DependencyObject)new XamlLoader(template.Component, template.File) { scope = template.Scope }.Create(template.Markup);
        }

        // "/<Assembly>;component/<path>", or "/<path>" in the given assembly: the assembly that holds
        // the resource, and the resource's name.
        internal static Assembly ComponentAssembly(string location, Assembly defaultAssembly, out string path)
        {
            path = location.TrimStart('/');
            int separator = path.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            if (separator < 0) return defaultAssembly;
            string assemblyName = path.Substring(0, separator);
            path = path.Substring(separator + ";component/".Length);
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName)
                ?? Assembly.Load(new AssemblyName(assemblyName));
        }

        // A property by name, a static one too (a binding reads those through an instance, as on the phone).
        internal static PropertyInfo FindProperty(Type type, string name, bool nonPublic)
        {
            BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.DeclaredOnly;
            if (nonPublic) flags |= BindingFlags.NonPublic;
            for (Type t = type; t != null; t = t.BaseType)
            {
                PropertyInfo property = t.GetProperties(flags).FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);
                if (property != null) return property;
            }
            return null;
        }

        // The dependency property behind a CLR property, by the field <Name>Property.
        internal static DependencyProperty FindDependencyProperty(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name + "Property", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (field != null && field.FieldType == typeof(DependencyProperty)) return (DependencyProperty)field.GetValue(null);
            }
            return null;
        }

        // A bound value made fit for the target type; false when it cannot be (the target is left).
        // An enum (Visibility) is reached only through a converter, as on the phone.
        internal static bool TryConvert(object value, Type type, out object result)
        {
            result = value;
            if (value == null) return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
            if (type.IsInstanceOfType(value)) return true;
            try
            {
                Type underlying = Nullable.GetUnderlyingType(type) ?? type;
                if (underlying.IsEnum)
                {
                    return false;
                }
                else if (type == typeof(string))
                {
                    result = Convert.ToString(value, CultureInfo.InvariantCulture);
                }
                else if (value is string)
                {
                    result = ConvertText((string)value, type, null);
                }
                else if (value is Uri && (type == typeof(ImageSource) || type == typeof(BitmapImage)))
                {
                    result = new BitmapImage { UriSource = (Uri)value };
                }
                else if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(underlying))
                {
                    result = Convert.ChangeType(value, underlying, CultureInfo.InvariantCulture);
                }
                else
                {
                    return false;
                }
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }
        }

        // An attribute's text as a value of the property's type.
        private static object ConvertText(string text, Type type, XElement element)
        {
            if (type == typeof(string) || type == typeof(object)) return text;
            Type underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (underlying.IsEnum) return Enum.Parse(underlying, text, true);
            if (underlying == typeof(bool)) return bool.Parse(text);
            if (underlying == typeof(int)) return int.Parse(text, CultureInfo.InvariantCulture);
            if (underlying == typeof(double)) return ParseDouble(text);
            if (underlying == typeof(Thickness))
            {
                double[] parts = text.Split(',').Select(ParseDouble).ToArray();
                if (parts.Length == 1) return new Thickness(parts[0], parts[0], parts[0], parts[0]);
                if (parts.Length == 2) return new Thickness(parts[0], parts[1], parts[0], parts[1]);
                if (parts.Length == 4) return new Thickness(parts[0], parts[1], parts[2], parts[3]);
                throw new FormatException("Not a Thickness: " + text);
            }
            if (underlying == typeof(GridLength))
            {
                if (text == "Auto") return new GridLength(1, GridUnitType.Auto);
                if (text.EndsWith("*", StringComparison.Ordinal))
                {
                    return new GridLength(text.Length == 1 ? 1 : ParseDouble(text.Substring(0, text.Length - 1)), GridUnitType.Star);
                }
                return new GridLength(ParseDouble(text), GridUnitType.Pixel);
            }
            if (underlying == typeof(Color)) return ParseColor(text);
            if (type == typeof(Brush) || type == typeof(SolidColorBrush)) return new SolidColorBrush(ParseColor(text));
            if (type == typeof(Uri)) return new Uri(text, UriKind.RelativeOrAbsolute);
            if (type == typeof(ImageSource) || type == typeof(BitmapImage)) return new BitmapImage { UriSource = new Uri(text, UriKind.RelativeOrAbsolute) };
            // "Automatic" and "Forever", which Silverlight accepts as a Duration, fail
            // TimeSpan.Parse here and throw FormatException.
            if (underlying == typeof(Duration)) return new Duration(TimeSpan.Parse(text, CultureInfo.InvariantCulture));
            if (type == typeof(PropertyPath)) return new PropertyPath(text);
            if (type == typeof(Type) && element != null)
            {
                int colon = text.IndexOf(':');
                XNamespace ns = colon < 0 ? element.GetDefaultNamespace() : element.GetNamespaceOfPrefix(text.Substring(0, colon));
                return ResolveType(ns + text.Substring(colon + 1));
            }
            // Point, CornerRadius, FontFamily and path-data Geometry have no branch above, so text
            // for them throws here, though Silverlight's XAML parser converts text to those types.
            throw new NotSupportedException("No conversion from text to " + type.Name + ".");
        }

        private static double ParseDouble(string text)
        {
            return double.Parse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        // "#AARRGGBB", "#RRGGBB" or one of the few named colours the XAML uses.
        private static Color ParseColor(string text)
        {
            switch (text)
            {
                // Named colours other than these three, such as Red, throw FormatException below,
                // whereas Silverlight's parser knows the full set of named colours.
                case "Black": return Color.FromArgb(0xFF, 0, 0, 0);
                case "White": return Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF);
                case "Transparent": return Color.FromArgb(0, 0xFF, 0xFF, 0xFF);
            }
            if (text.StartsWith("#", StringComparison.Ordinal) && (text.Length == 7 || text.Length == 9))
            {
                uint argb = uint.Parse(text.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                if (text.Length == 7) argb |= 0xFF000000;
                return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
            }
            throw new FormatException("Not a colour: " + text);
        }

        private static Type ResolveType(XName name)
        {
            Type type;
            lock (Types)
            {
                if (Types.TryGetValue(name, out type)) return type;
            }
            string ns = name.NamespaceName;
            if (ns == PresentationNamespace)
            {
                Assembly platform = typeof(XamlLoader).Assembly;
                type = PresentationClrNamespaces.Select(n => platform.GetType(n + "." + name.LocalName)).FirstOrDefault(t => t != null);
            }
            else if (ns.StartsWith(ClrNamespacePrefix, StringComparison.Ordinal))
            {
                // The assembly part names the phone's assembly; the type is looked for in every loaded one.
                string clrName = ns.Substring(ClrNamespacePrefix.Length).Split(';')[0] + "." + name.LocalName;
                type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(clrName)).FirstOrDefault(t => t != null);
            }
            if (type == null) throw new NotSupportedException("Unknown XAML type " + name.LocalName + " (" + ns + ").");
            lock (Types)
            {
                Types[name] = type;
            }
            return type;
        }

        // Applies the element's attributes and content to obj (the component, for the root).
        private void Fill(object obj, XElement element)
        {
            ancestors.Add(obj);
            try
            {
                string name = (string)element.Attribute(X + "Name");
                if (name != null) SetName(obj, name);
                foreach (XAttribute attribute in element.Attributes())
                {
                    if (attribute.IsNamespaceDeclaration || attribute.Name.Namespace == X) continue;
                    ApplyAttribute(obj, element, attribute);
                }
                foreach (XNode node in element.Nodes())
                {
                    XElement child = node as XElement;
                    if (child == null)
                    {
                        XText text = node as XText;
                        if (text != null && text.Value.Trim().Length > 0) AddContent(obj, text.Value.Trim(), null);
                    }
                    else if (child.Name.LocalName.Contains('.'))
                    {
                        ApplyPropertyElement(obj, child);
                    }
                    else
                    {
                        AddContent(obj, Create(child), child);
                    }
                }
            }
            catch (Exception e)
            {
                // Reported once, where it happened (a nested control's own .xaml included).
                Exception error = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                if (error is XamlParseException) ExceptionDispatchInfo.Capture(error).Throw();
                IXmlLineInfo line = element;
                throw new XamlParseException(string.Format("{0}({1},{2}): <{3}>: {4}", file, line.LineNumber, line.LinePosition, element.Name.LocalName, error.Message), error);
            }
            finally
            {
                ancestors.RemoveAt(ancestors.Count - 1);
            }
        }

        private object Create(XElement element)
        {
            Type type = ResolveType(element.Name);
            if (!element.HasElements && element.Value.Trim().Length > 0 && ContentProperty(type) == null)
            {
                // A value written as text, such as <Color x:Key="...">#FF1F1F1F</Color>.
                return ConvertText(element.Value.Trim(), type, element);
            }
            object obj = Activator.CreateInstance(type, true);
            DataTemplate template = obj as DataTemplate;
            if (template != null)
            {
                template.Markup = element.Elements().FirstOrDefault();
                template.File = file;
                template.Component = root;
                template.Scope = Dictionaries();
                return template;
            }
            Fill(obj, element);
            return obj;
        }

        private void SetName(object obj, string name)
        {
            FrameworkElement nameScope = ancestors[0] as FrameworkElement;
            if (nameScope != null) nameScope.RegisterName(name, obj);
            PropertyInfo property = FindProperty(obj.GetType(), "Name", true);
            if (property != null && property.PropertyType == typeof(string) && property.GetSetMethod(true) != null)
            {
                property.SetValue(obj, name);
            }
        }

        private void ApplyAttribute(object obj, XElement element, XAttribute attribute)
        {
            string memberName = attribute.Name.LocalName;
            int dot = memberName.IndexOf('.');
            if (dot >= 0)
            {
                // An attached property (Grid.Row, Storyboard.TargetName): its owner's Set method.
                XNamespace ns = attribute.Name.Namespace == XNamespace.None ? element.GetDefaultNamespace() : attribute.Name.Namespace;
                Type owner = ResolveType(ns + memberName.Substring(0, dot));
                MethodInfo setter = owner.GetMethod("Set" + memberName.Substring(dot + 1), BindingFlags.Public | BindingFlags.Static);
                if (setter == null) throw new NotSupportedException("No attached property " + memberName + ".");
                Type valueType = setter.GetParameters()[1].ParameterType;
                setter.Invoke(null, new[] { obj, IsMarkup(attribute.Value) ? MarkupValue(attribute.Value, valueType) : ConvertText(attribute.Value, valueType, element) });
                return;
            }
            EventInfo eventInfo = obj.GetType().GetEvent(memberName);
            if (eventInfo != null)
            {
                WireEvent(obj, eventInfo, attribute.Value);
                return;
            }
            PropertyInfo property = FindProperty(obj.GetType(), memberName, false);
            if (property == null) throw new NotSupportedException(obj.GetType().Name + " has no property or event " + memberName + ".");
            if (IsMarkup(attribute.Value) && MarkupName(attribute.Value) == "Binding")
            {
                CreateBinding(obj, property, attribute.Value);
                return;
            }
            object value = IsMarkup(attribute.Value) ? MarkupValue(attribute.Value, property.PropertyType) : ConvertText(attribute.Value, property.PropertyType, element);
            property.SetValue(obj, value);
        }

        // Handler="Method": a method of the component (private ones too) fit for the event.
        private void WireEvent(object obj, EventInfo eventInfo, string methodName)
        {
            for (Type t = root.GetType(); t != null; t = t.BaseType)
            {
                foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (method.Name != methodName) continue;
                    Delegate handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, root, method, false);
                    if (handler == null) continue;
                    eventInfo.AddEventHandler(obj, handler);
                    return;
                }
            }
            throw new MissingMethodException(root.GetType().Name + " has no method " + methodName + " for the event " + eventInfo.Name + ".");
        }

        private void CreateBinding(object obj, PropertyInfo property, string markup)
        {
            string path = "";
            bool twoWay = false;
            IValueConverter converter = null;
            object parameter = null, source = null;
            foreach (KeyValuePair<string, string> argument in MarkupArguments(markup))
            {
                switch (argument.Key)
                {
                    case "":
                    case "Path":
                        path = argument.Value;
                        break;
                    case "Mode":
                        // Mode=OneTime, which Silverlight accepts, throws here; any mode but
                        // TwoWay binds one way, as does a binding with no Mode.
                        if (argument.Value != "TwoWay" && argument.Value != "OneWay") throw new NotSupportedException("Binding mode " + argument.Value + ".");
                        twoWay = argument.Value == "TwoWay";
                        break;
                    case "Converter":
                        converter = (IValueConverter)MarkupValue(argument.Value, typeof(IValueConverter));
                        break;
                    case "ConverterParameter":
                        parameter = IsMarkup(argument.Value) ? MarkupValue(argument.Value, typeof(object)) : argument.Value;
                        break;
                    case "Source":
                        source = MarkupValue(argument.Value, typeof(object));
                        break;
                    default:
                        // Binding properties that Silverlight supports but this switch lacks, such
                        // as ElementName and RelativeSource, throw NotSupportedException here.
                        throw new NotSupportedException("Binding " + argument.Key + ".");
                }
            }
            FrameworkElement context = null;
            for (int i = ancestors.Count - 1; i >= 0 && context == null; i--) context = ancestors[i] as FrameworkElement;
            if (context == null) throw new NotSupportedException("A binding outside any element.");
            new Binding(obj, property, context, path, twoWay, converter, parameter, source);
        }

        // The markup's resources from the inside out (a template's go on where it was written).
        private List<ResourceDictionary> Dictionaries()
        {
            List<ResourceDictionary> dictionaries = new List<ResourceDictionary>();
            for (int i = ancestors.Count - 1; i >= 0; i--)
            {
                object ancestor = ancestors[i];
                if (ancestor is ResourceDictionary) dictionaries.Add((ResourceDictionary)ancestor);
                if (ancestor is FrameworkElement) dictionaries.Add(((FrameworkElement)ancestor).Resources);
                if (ancestor is Application) dictionaries.Add(((Application)ancestor).Resources);
            }
            dictionaries.AddRange(scope);
            return dictionaries;
        }

        // {StaticResource Key}: the markup's resources from the inside out, then the application's.
        private object MarkupValue(string markup, Type type)
        {
            string name = MarkupName(markup);
            // Other extensions Silverlight handles in attribute values, such as {x:Null},
            // {TemplateBinding} and {RelativeSource}, throw NotSupportedException here; {Binding}
            // reaches CreateBinding instead.
            if (name != "StaticResource") throw new NotSupportedException("Markup extension " + name + " here.");
            string key = MarkupArguments(markup).Single().Value;
            List<ResourceDictionary> dictionaries = Dictionaries();
            if (Application.Current != null) dictionaries.Add(Application.Current.Resources);
            foreach (ResourceDictionary dictionary in dictionaries)
            {
                object value = dictionary != null ? dictionary[key] : null;
                if (value == null) continue;
                object converted;
                if (!TryConvert(value, type, out converted)) throw new InvalidCastException("Resource " + key + " is not a " + type.Name + ".");
                return converted;
            }
            throw new KeyNotFoundException("No resource " + key + ".");
        }

        // <Owner.Property>: the value(s) set, or added to the property's collection.
        private void ApplyPropertyElement(object obj, XElement element)
        {
            string memberName = element.Name.LocalName;
            int dot = memberName.IndexOf('.');
            Type owner = ResolveType(element.Name.Namespace + memberName.Substring(0, dot));
            string propertyName = memberName.Substring(dot + 1);
            List<XElement> valueElements = element.Elements().ToList();
            List<object> values = valueElements.Select(Create).ToList();
            if (!owner.IsInstanceOfType(obj))
            {
                // An attached collection (VisualStateManager.VisualStateGroups): its Get method.
                MethodInfo getter = owner.GetMethod("Get" + propertyName, BindingFlags.Public | BindingFlags.Static);
                if (getter == null) throw new NotSupportedException("No attached property " + memberName + ".");
                object collection = getter.Invoke(null, new[] { obj });
                for (int i = 0; i < values.Count; i++) AddToCollection(collection, values[i], valueElements[i]);
                return;
            }
            PropertyInfo property = FindProperty(obj.GetType(), propertyName, false);
            if (property == null) throw new NotSupportedException(obj.GetType().Name + " has no property " + propertyName + ".");
            if (values.Count == 1 && property.PropertyType.IsInstanceOfType(values[0]) && property.GetSetMethod(true) != null)
            {
                property.SetValue(obj, values[0]);
                return;
            }
            for (int i = 0; i < values.Count; i++) AddToCollection(property.GetValue(obj), values[i], valueElements[i]);
        }

        // A child element (or text) of obj: its content property set, or added to.
        private void AddContent(object obj, object value, XElement valueElement)
        {
            if (obj is ResourceDictionary || (obj is IList && !(obj is UIElement)))
            {
                AddToCollection(obj, value, valueElement);
                return;
            }
            PropertyInfo property = ContentProperty(obj.GetType());
            if (property == null) throw new NotSupportedException(obj.GetType().Name + " takes no content.");
            if (property.PropertyType.IsInstanceOfType(value))
            {
                property.SetValue(obj, value);
            }
            else
            {
                AddToCollection(property.GetValue(obj), value, valueElement);
            }
        }

        /// <summary>
        /// Chosen by the first name from ContentPropertyNames that the type has, not by a
        /// ContentPropertyAttribute as in Silverlight; nonPublic is true, so a non-public property
        /// with one of those names also counts.
        /// </summary>
        private static PropertyInfo ContentProperty(Type type)
        {
            return ContentPropertyNames.Select(n => FindProperty(type, n, true)).FirstOrDefault(p => p != null);
        }

        private static void AddToCollection(object collection, object value, XElement valueElement)
        {
            ResourceDictionary dictionary = collection as ResourceDictionary;
            if (dictionary != null)
            {
                string key = valueElement == null ? null : (string)valueElement.Attribute(X + "Key") ?? (string)valueElement.Attribute(X + "Name");
                if (key == null) throw new NotSupportedException("A resource without x:Key.");
                dictionary[key] = value;
                return;
            }
            IList list = collection as IList;
            if (list == null) throw new NotSupportedException("Cannot add a " + value.GetType().Name + " to " + (collection == null ? "null" : collection.GetType().Name) + ".");
            list.Add(value);
        }

        private static bool IsMarkup(string text)
        {
            // Text that starts with the {} escape counts as plain text, but its callers pass it on
            // with the {} still at the front, whereas Silverlight drops the escape before
            // converting the value.
            return text.StartsWith("{", StringComparison.Ordinal) && !text.StartsWith("{}", StringComparison.Ordinal);
        }

        private static string MarkupName(string markup)
        {
            string inner = markup.Substring(1, markup.Length - 2).Trim();
            int space = inner.IndexOf(' ');
            return space < 0 ? inner : inner.Substring(0, space);
        }

        // "{Name a, B=b, C={...}}" as ("", a), (B, b), (C, {...}).
        private static List<KeyValuePair<string, string>> MarkupArguments(string markup)
        {
            if (!markup.EndsWith("}", StringComparison.Ordinal)) throw new FormatException("Unclosed markup extension: " + markup);
            string inner = markup.Substring(1, markup.Length - 2).Trim();
            int space = inner.IndexOf(' ');
            List<KeyValuePair<string, string>> arguments = new List<KeyValuePair<string, string>>();
            if (space < 0) return arguments;
            string rest = inner.Substring(space + 1);
            int depth = 0;
            int start = 0;
            for (int i = 0; i <= rest.Length; i++)
            {
                if (i < rest.Length && rest[i] == '{') depth++;
                if (i < rest.Length && rest[i] == '}') depth--;
                if (i < rest.Length && (rest[i] != ',' || depth > 0)) continue;
                string part = rest.Substring(start, i - start).Trim();
                start = i + 1;
                int equals = part.IndexOf('=');
                int brace = part.IndexOf('{');
                if (equals > 0 && (brace < 0 || equals < brace))
                {
                    arguments.Add(new KeyValuePair<string, string>(part.Substring(0, equals).Trim(), part.Substring(equals + 1).Trim()));
                }
                else if (part.Length > 0)
                {
                    arguments.Add(new KeyValuePair<string, string>("", part));
                }
            }
            return arguments;
        }
    }
}
