// Stand-in for Silverlight's System.Windows.Threading.Dispatcher and DispatcherTimer: one UI
// thread, started at first use, runs the queued work and the timers' ticks in order. An exception
// that escapes a queued item goes to Application.UnhandledException and, unhandled, ends the app
// as on the phone. Invoke and RunUntil are the host's and the tests' way onto that thread.
using System.Collections.Generic;
using System.Threading;

namespace System.Windows.Threading
{
    public sealed class Dispatcher
    {
        private static readonly Dispatcher uiDispatcher = new Dispatcher();
        private readonly Queue<Action> queue = new Queue<Action>();
        private readonly Thread thread;
        private readonly List<Waiter> waiters = new List<Waiter>();

        private Dispatcher()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "UI thread" };
            thread.Start();
        }

        internal static Dispatcher UiDispatcher
        {
            get { return uiDispatcher; }
        }

        // Raised when the app ends: with the exception that ended it, or null when it ended
        // itself (Application.Terminate).
        public static event Action<Exception> AppEnded;

        internal static void EndApp(Exception error)
        {
            Action<Exception> ended = AppEnded;
            if (ended != null) ended(error);
        }

        public bool CheckAccess()
        {
            return Thread.CurrentThread == thread;
        }

        public void BeginInvoke(Action a)
        {
            lock (queue)
            {
                queue.Enqueue(a);
                Monitor.PulseAll(queue);
            }
        }

        public void BeginInvoke(Delegate d, params object[] args)
        {
            BeginInvoke(() => d.DynamicInvoke(args));
        }

        // Runs the action on the UI thread and waits for it; its exception is thrown here.
        public void Invoke(Action a)
        {
            if (CheckAccess())
            {
                a();
                return;
            }
            Exception error = null;
            var done = new ManualResetEventSlim();
            BeginInvoke(() =>
            {
                try { a(); }
                catch (Exception e) { error = e; }
                finally { done.Set(); }
            });
            done.Wait();
            if (error != null) throw new InvalidOperationException("Invoke failed on the UI thread: " + error.Message, error);
        }

        // Waits until the condition, checked on the UI thread now and after each queued item,
        // holds; false when it does not within the timeout.
        public bool RunUntil(Func<bool> condition, TimeSpan timeout)
        {
            var waiter = new Waiter { Condition = condition };
            Invoke(() =>
            {
                waiter.Met = condition();
                if (!waiter.Met) lock (queue) waiters.Add(waiter);
            });
            DateTime end = DateTime.UtcNow + timeout;
            lock (queue)
            {
                while (!waiter.Met)
                {
                    TimeSpan left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                    {
                        waiters.Remove(waiter);
                        return false;
                    }
                    Monitor.Wait(queue, left);
                }
                return true;
            }
        }

        private void Run()
        {
            while (true)
            {
                Action next;
                lock (queue)
                {
                    while (queue.Count == 0) Monitor.Wait(queue);
                    next = queue.Dequeue();
                }
                try
                {
                    next();
                }
                catch (Exception e)
                {
                    Exception error = e is Reflection.TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                    if (Application.Current == null || !Application.Current.RaiseUnhandledException(error))
                    {
                        EndApp(error);
                    }
                }
                Waiter[] waiting;
                lock (queue) waiting = waiters.ToArray();
                foreach (Waiter waiter in waiting)
                {
                    bool met;
                    try { met = waiter.Condition(); }
                    catch (Exception) { met = false; }
                    if (met) lock (queue) { waiter.Met = true; waiters.Remove(waiter); }
                }
                lock (queue) Monitor.PulseAll(queue);
            }
        }
    }

    internal sealed class Waiter
    {
        public Func<bool> Condition;
        public bool Met;
    }

    public class DispatcherTimer
    {
        private Timer timer;

        public TimeSpan Interval { get; set; }

        public bool IsEnabled { get; private set; }

        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            IsEnabled = true;
            Timer started = null;
            started = new Timer(_ => Dispatcher.UiDispatcher.BeginInvoke(() =>
            {
                EventHandler tick = Tick;
                if (timer == started && IsEnabled && tick != null) tick(this, EventArgs.Empty);
            }), null, Interval, Interval);
            timer = started;
        }

        public void Stop()
        {
            IsEnabled = false;
            if (timer != null) timer.Dispose();
            timer = null;
        }
    }
}
