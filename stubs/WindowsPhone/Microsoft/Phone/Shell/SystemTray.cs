// Stand-in for the phone's Microsoft.Phone.Shell.SystemTray (its attached ProgressIndicator)
// and ProgressIndicator, as values (nothing is drawn).
using System.Windows;

namespace Microsoft.Phone.Shell
{
    public static class SystemTray
    {
        public static readonly DependencyProperty ProgressIndicatorProperty =
            DependencyProperty.Register("ProgressIndicator", typeof(ProgressIndicator), typeof(SystemTray), null);
    }

    public class ProgressIndicator : DependencyObject
    {
        public bool IsIndeterminate { get; set; }

        public bool IsVisible { get; set; }
    }
}
