// Stand-in for Silverlight's System.Windows.Threading.Dispatcher and DispatcherTimer. The UI
// thread (its queue and its timers) is not written yet: BeginInvoke and DispatcherTimer.Start
// throw.
namespace System.Windows.Threading
{
    public sealed class Dispatcher
    {
        private static readonly Dispatcher uiDispatcher = new Dispatcher();

        private Dispatcher()
        {
        }

        internal static Dispatcher UiDispatcher
        {
            get { return uiDispatcher; }
        }

        public void BeginInvoke(Action a)
        {
            throw new NotImplementedException("Dispatcher.BeginInvoke: the UI thread is not written yet.");
        }

        public void BeginInvoke(Delegate d, params object[] args)
        {
            throw new NotImplementedException("Dispatcher.BeginInvoke: the UI thread is not written yet.");
        }
    }

    public class DispatcherTimer
    {
        public TimeSpan Interval { get; set; }

        public bool IsEnabled { get; private set; }

        public event EventHandler Tick;

        public void Start()
        {
            throw new NotImplementedException("DispatcherTimer.Start: the UI thread is not written yet.");
        }

        public void Stop()
        {
            IsEnabled = false;
        }
    }
}
