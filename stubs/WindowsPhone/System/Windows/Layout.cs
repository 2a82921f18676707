// Stand-in for Silverlight's layout values in System.Windows: Thickness, GridLength,
// GridUnitType, HorizontalAlignment, VerticalAlignment and FlowDirection. They are only stored:
// there is no layout here.
namespace System.Windows
{
    public struct Thickness
    {
        /// <summary>
        /// Silverlight's Thickness exposes Left, Top, Right and Bottom; this stub stores the four
        /// sides but offers no way to read them.
        /// </summary>
        private readonly double left;
        private readonly double top;
        private readonly double right;
        private readonly double bottom;

        public Thickness(double left, double top, double right, double bottom)
        {
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
        }
    }

    public struct GridLength
    {
        private readonly double value;
        private readonly GridUnitType gridUnitType;

        public GridLength(double value, GridUnitType type)
        {
            this.value = value;
            gridUnitType = type;
        }
    }

    public enum GridUnitType
    {
        Auto,
        Pixel,
        Star
    }

    public enum HorizontalAlignment
    {
        Stretch,
        Left,
        Center
    }

    public enum VerticalAlignment
    {
        Stretch,
        Top,
        Bottom
    }

    public enum FlowDirection
    {
        LeftToRight,
        RightToLeft
    }
}
