// Stand-in for Silverlight's System.Windows.Deployment: only Current, whose Dispatcher is the
// UI thread's.
namespace System.Windows
{
    public sealed class Deployment : DependencyObject
    {
        private static readonly Deployment current = new Deployment();

        private Deployment()
        {
        }

        public static Deployment Current
        {
            get { return current; }
        }
    }
}
