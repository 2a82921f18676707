// Stand-in for Silverlight's System.Windows.Application: the running app (Current), its
// resources (with the phone theme's keys), root visual and packaged files (which lie beside the
// app's assembly).
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Resources;

namespace System.Windows
{
    public class Application
    {
        public Application()
        {
            Current = this;
            Host = new SilverlightHost();
            Resources = new ResourceDictionary();
            AddThemeResources(Resources);
            ApplicationLifetimeObjects = new List<object>();
        }

        public static Application Current { get; private set; }

        public SilverlightHost Host { get; private set; }

        public ResourceDictionary Resources { get; private set; }

        public UIElement RootVisual { get; set; }

        // Filled from App.xaml (PhoneApplicationService).
        public IList ApplicationLifetimeObjects { get; private set; }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        // A packaged file such as nokia_tv_config.ini; null when there is none.
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            if (uriResource == null) throw new ArgumentNullException("uriResource");
            string path = Path.Combine(AppContext.BaseDirectory, uriResource.OriginalString.TrimStart('/'));
            if (!File.Exists(path)) return null;
            return new StreamResourceInfo(File.OpenRead(path));
        }

        // Builds the element tree of a .xaml on the component (called by the generated
        // InitializeComponent); System/Windows/Markup/XamlLoader.cs does it.
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            if (component == null) throw new ArgumentNullException("component");
            if (resourceLocator == null) throw new ArgumentNullException("resourceLocator");
            Markup.XamlLoader.Load(component, resourceLocator);
        }

        public void Terminate()
        {
            Threading.Dispatcher.EndApp(null);
        }

        // True when a handler marked the exception handled.
        internal bool RaiseUnhandledException(Exception error)
        {
            var args = new ApplicationUnhandledExceptionEventArgs { ExceptionObject = error };
            EventHandler<ApplicationUnhandledExceptionEventArgs> handler = UnhandledException;
            if (handler != null) handler(this, args);
            return args.Handled;
        }

        // The phone's theme resources (dark theme) that the app's XAML and code look up by key.
        private static void AddThemeResources(ResourceDictionary resources)
        {
            resources["PhoneTextNormalStyle"] = new Style { TargetType = typeof(TextBlock) };
            resources["PhoneTextTitle2Style"] = new Style { TargetType = typeof(TextBlock) };
            resources["PhoneChromeBrush"] = new SolidColorBrush(Color.FromArgb(0xFF, 0x1F, 0x1F, 0x1F));
            resources["PhoneAccentBrush"] = new SolidColorBrush(Color.FromArgb(0xFF, 0x1B, 0xA1, 0xE2));
            resources["PhoneDisabledBrush"] = new SolidColorBrush(Color.FromArgb(0x66, 0xFF, 0xFF, 0xFF));
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public Exception ExceptionObject { get; set; }

        public bool Handled { get; set; }
    }
}
