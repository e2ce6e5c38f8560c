// Stand-in for Microsoft.Phone.Scheduler: the scheduled action service keeps what was added (no agent
// ever runs here).
using System;
using System.Collections.Generic;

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
