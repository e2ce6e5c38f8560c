// Stand-in for Silverlight's Dispatcher, DispatcherTimer and the UI thread: one UI thread runs every
// queued work item in order; await on it resumes on it.
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace System.Windows.Threading
{
    public sealed class Dispatcher
    {
        private static readonly object CreateLock = new object();
        private static Dispatcher ui;

        private readonly Queue<Action> queue = new Queue<Action>();
        private readonly Thread thread;
        private bool busy;
        private long lastActivity;
        private static int outsideWork;

        private Dispatcher()
        {
            lastActivity = Stopwatch.GetTimestamp();
            thread = new Thread(Run) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        internal static Dispatcher UI
        {
            get
            {
                lock (CreateLock)
                {
                    if (ui == null)
                    {
                        ui = new Dispatcher();
                    }

                    return ui;
                }
            }
        }

        public bool CheckAccess()
        {
            return Thread.CurrentThread == thread;
        }

        /// <summary>
        /// The returned operation is an empty object here, with no Status or completion events as
        /// in Silverlight; the action only joins this stub's queue, which its own background thread
        /// named UI works through in order.
        /// </summary>
        public DispatcherOperation BeginInvoke(Action a)
        {
            Enqueue(a);
            return new DispatcherOperation();
        }

        public DispatcherOperation BeginInvoke(Delegate d, params object[] args)
        {
            Enqueue(() => d.DynamicInvoke(args));
            return new DispatcherOperation();
        }

        /// <summary>
        /// Stand-in hook for the Host and tests: runs the action on the UI thread and waits for it.
        /// An exception thrown by the action is rethrown to the caller.
        /// </summary>
        public void Invoke(Action action)
        {
            Invoke<object>(() =>
            {
                action();
                return null;
            });
        }

        /// <summary>Stand-in hook: runs the function on the UI thread and returns its result.</summary>
        public T Invoke<T>(Func<T> function)
        {
            if (CheckAccess())
            {
                return function();
            }

            T result = default(T);
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim(false))
            {
                Enqueue(() =>
                {
                    try
                    {
                        result = function();
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e is System.Reflection.TargetInvocationException && e.InnerException != null ? e.InnerException : e);
                    }
                    finally
                    {
                        done.Set();
                    }
                }, false);
                done.Wait();
            }

            if (error != null)
            {
                error.Throw();
            }

            return result;
        }

        /// <summary>
        /// Stand-in hook: waits until the UI queue is empty, no work item runs, the thread pool has
        /// nothing queued and no stand-in download (images, web browser) is in flight, and that has
        /// lasted for <paramref name="quiet"/>. False when <paramref name="timeout"/> passes first.
        /// </summary>
        public bool WaitForIdle(TimeSpan quiet, TimeSpan timeout)
        {
            if (CheckAccess())
            {
                throw new InvalidOperationException("WaitForIdle is called from outside the UI thread.");
            }

            Stopwatch clock = Stopwatch.StartNew();
            long quietTicks = (long)(quiet.TotalSeconds * Stopwatch.Frequency);
            while (clock.Elapsed < timeout)
            {
                lock (queue)
                {
                    bool idle = queue.Count == 0 && !busy && Volatile.Read(ref outsideWork) == 0
                        && ThreadPool.PendingWorkItemCount == 0;
                    if (!idle)
                    {
                        lastActivity = Stopwatch.GetTimestamp();
                    }
                    else if (Stopwatch.GetTimestamp() - lastActivity >= quietTicks)
                    {
                        return true;
                    }
                }

                Thread.Sleep(10);
            }

            return false;
        }

        /// <summary>Counts stand-in background work (downloads) that WaitForIdle waits for.</summary>
        internal static void BeginOutsideWork()
        {
            Interlocked.Increment(ref outsideWork);
        }

        internal static void EndOutsideWork()
        {
            Interlocked.Decrement(ref outsideWork);
        }

        private void Enqueue(Action action, bool reportErrors = true)
        {
            Action item = action;
            if (reportErrors)
            {
                item = () =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        Application.ReportUnhandledException(e is System.Reflection.TargetInvocationException && e.InnerException != null ? e.InnerException : e);
                    }
                };
            }

            lock (queue)
            {
                queue.Enqueue(item);
                lastActivity = Stopwatch.GetTimestamp();
                Monitor.PulseAll(queue);
            }
        }

        private void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(this));
            while (true)
            {
                Action next;
                lock (queue)
                {
                    while (queue.Count == 0)
                    {
                        Monitor.Wait(queue);
                    }

                    next = queue.Dequeue();
                    busy = true;
                }

                try
                {
                    next();
                }
                catch (Exception e)
                {
                    // An exception from a work item goes to Application.UnhandledException, and
                    // the loop goes on with the next item whatever the handler does, unlike the
                    // phone, where an exception left unhandled ends the app.
                    Application.ReportUnhandledException(e);
                }
                finally
                {
                    lock (queue)
                    {
                        busy = false;
                        lastActivity = Stopwatch.GetTimestamp();
                    }
                }
            }
        }
    }

    public class DispatcherOperation
    {
    }

    public class DispatcherSynchronizationContext : SynchronizationContext
    {
        private readonly Dispatcher dispatcher;

        public DispatcherSynchronizationContext(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            dispatcher.BeginInvoke(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            dispatcher.Invoke(() => d(state));
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }
    }

    public class DispatcherTimer
    {
        private Timer timer;

        public TimeSpan Interval { get; set; }

        public bool IsEnabled
        {
            get { return timer != null; }
        }

        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            long period = Math.Max(1, (long)Interval.TotalMilliseconds);
            Timer created = null;
            // Each tick is queued onto the stub's UI thread from a thread-pool timer, and the
            // check on the timer instance drops a tick that was queued before Stop or a later
            // Start.
            created = new Timer(_ => Dispatcher.UI.BeginInvoke(() =>
            {
                if (timer == created && Tick != null)
                {
                    Tick(this, EventArgs.Empty);
                }
            }), null, period, period);
            timer = created;
        }

        public void Stop()
        {
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
        }
    }
}
