// Stand-in for Microsoft.Phone.Scheduler: the scheduled action service keeps what was added, and runs
// the app's scheduled task agent (named in WMAppManifest.xml) once for a periodic task after it is
// added, as the phone runs it later: one run at a time, a run ending at NotifyComplete or after the
// 25 seconds the phone gives a periodic agent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Microsoft.Phone.Scheduler
{
    public abstract class ScheduledAction
    {
        protected ScheduledAction(string name)
        {
            Name = name;
            ExpirationTime = DateTime.Now.AddDays(14);
        }

        public string Name { get; private set; }

        public DateTime ExpirationTime { get; set; }

        public bool IsEnabled
        {
            get { return true; }
        }
    }

    public abstract class ScheduledTask : ScheduledAction
    {
        protected ScheduledTask(string name)
            : base(name)
        {
        }

        public string Description { get; set; }
    }

    public sealed class PeriodicTask : ScheduledTask
    {
        public PeriodicTask(string name)
            : base(name)
        {
        }
    }

    public abstract class ScheduledTaskAgent
    {
        private static long runStarted;

        protected abstract void OnInvoke(ScheduledTask task);

        /// <summary>The agent has done its work.</summary>
        protected void NotifyComplete()
        {
            Finish();
        }

        private static void Finish()
        {
            Interlocked.Exchange(ref runStarted, 0);
        }

        /// <summary>Runs the manifest's ScheduledTaskAgent for the task on a worker thread, unless a run
        /// is going on.</summary>
        internal static void Run(ScheduledTask task)
        {
            XElement agent = XDocument.Load("WMAppManifest.xml").Descendants("BackgroundServiceAgent")
                .FirstOrDefault(a => (string)a.Attribute("Specifier") == "ScheduledTaskAgent");
            long started = Interlocked.Read(ref runStarted);
            if (agent == null || (started != 0 && DateTime.UtcNow.Ticks - started < TimeSpan.TicksPerSecond * 25)
                || Interlocked.CompareExchange(ref runStarted, DateTime.UtcNow.Ticks, started) != started)
            {
                return;
            }

            Type type = Type.GetType((string)agent.Attribute("Type") + ", " + (string)agent.Attribute("Source"), true);
            Task.Run(() =>
            {
                try
                {
                    ((ScheduledTaskAgent)Activator.CreateInstance(type)).OnInvoke(task);
                }
                catch (Exception)
                {
                    Finish();
                }
            });
        }
    }

    public class SchedulerServiceException : Exception
    {
        public SchedulerServiceException()
        {
        }

        public SchedulerServiceException(string message)
            : base(message)
        {
        }
    }

    public static class ScheduledActionService
    {
        private static readonly Dictionary<string, ScheduledAction> Actions = new Dictionary<string, ScheduledAction>();

        public static ScheduledAction Find(string name)
        {
            lock (Actions)
            {
                ScheduledAction action;
                return Actions.TryGetValue(name, out action) ? action : null;
            }
        }

        public static void Add(ScheduledAction action)
        {
            lock (Actions)
            {
                if (Actions.ContainsKey(action.Name))
                {
                    throw new InvalidOperationException("A scheduled action named " + action.Name + " exists already.");
                }

                Actions[action.Name] = action;
            }

            if (action is PeriodicTask)
            {
                ScheduledTaskAgent.Run((ScheduledTask)action);
            }
        }

        public static void Remove(string name)
        {
            lock (Actions)
            {
                if (!Actions.Remove(name))
                {
                    throw new InvalidOperationException("No scheduled action is named " + name + ".");
                }
            }
        }
    }
}
