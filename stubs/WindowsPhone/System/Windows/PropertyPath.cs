// Stand-in for Silverlight's System.Windows.PropertyPath (Storyboard.TargetProperty in XAML).
namespace System.Windows
{
    public sealed class PropertyPath
    {
        public PropertyPath(string path)
        {
            Path = path;
        }

        internal string Path { get; private set; }
    }
}
