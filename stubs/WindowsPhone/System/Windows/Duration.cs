// Stand-in for Silverlight's System.Windows.Duration: a length of time (media, animations).
namespace System.Windows
{
    public struct Duration
    {
        private readonly TimeSpan timeSpan;

        internal Duration(TimeSpan timeSpan)
        {
            this.timeSpan = timeSpan;
        }

        public TimeSpan TimeSpan
        {
            get { return timeSpan; }
        }
    }
}
