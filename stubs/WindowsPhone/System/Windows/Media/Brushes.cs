// Stand-in for Silverlight's System.Windows.Media brushes and colours: Brush, SolidColorBrush,
// ImageBrush, ImageSource, Color and Colors (values only; nothing is drawn).
namespace System.Windows.Media
{
    public abstract class Brush : DependencyObject
    {
    }

    public sealed class SolidColorBrush : Brush
    {
        private readonly Color color;

        /// <summary>
        /// Silverlight's SolidColorBrush exposes the colour as a read-write Color property; here it
        /// is only stored.
        /// </summary>
        public SolidColorBrush(Color color)
        {
            this.color = color;
        }
    }

    public sealed class ImageBrush : Brush
    {
        public ImageSource ImageSource { get; set; }
    }

    public abstract class ImageSource : DependencyObject
    {
    }

    public struct Color
    {
        private readonly byte a;
        private readonly byte r;
        private readonly byte g;
        private readonly byte b;

        private Color(byte a, byte r, byte g, byte b)
        {
            this.a = a;
            this.r = r;
            this.g = g;
            this.b = b;
        }

        /// <summary>
        /// FromArgb is internal here, but public in Silverlight.
        /// </summary>
        internal static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color(a, r, g, b);
        }
    }

    public static class Colors
    {
        public static Color White
        {
            get { return Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF); }
        }
    }
}
