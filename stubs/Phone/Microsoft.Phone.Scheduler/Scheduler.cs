// Stand-in for Microsoft.Phone.Scheduler: the scheduled action service keeps what was added, and runs
// the app's scheduled task agent (named in WMAppManifest.xml) once for a periodic task after it is
// added, as the phone runs it later: a new run only 25 seconds (the time the phone gives a periodic
// agent) after the last one started. The phone runs one at most every half hour, and what an agent left
// going after NotifyComplete (its downloads) cannot be stopped here, so a second run waits it out.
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

        /// <summary>The agent has done its work; the next run still waits for the 25 seconds.</summary>
        protected void NotifyComplete()
        {
        }

        /// <summary>The next run starts at once: on a new phone, or after the agent failed.</summary>
        internal static void Finish()
        {
            Interlocked.Exchange(ref runStarted, 0);
        }

        /// <summary>Runs the manifest's ScheduledTaskAgent for the task on a worker thread, unless the last
        /// run started less than 25 seconds ago.</summary>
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

        /// <summary>A new phone has no scheduled actions and no agent run behind it.</summary>
        public static void Reset()
        {
            lock (Actions)
            {
                Actions.Clear();
            }

            ScheduledTaskAgent.Finish();
        }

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
