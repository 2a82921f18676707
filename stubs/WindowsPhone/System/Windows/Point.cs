// Stand-in for Silverlight's System.Windows.Point (not in .NET outside Windows).
namespace System.Windows
{
    public struct Point
    {
        private readonly double x;
        private readonly double y;

        public Point(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        public double X
        {
            get { return x; }
        }

        public double Y
        {
            get { return y; }
        }
    }
}
