/*
 * Keeps a bounded, in-memory history of formatted log lines in one lazily created instance shared
 * by the process. Each static level method gets the caller's member name, file path and line from
 * compiler caller attributes and forwards them to a public Log overload. That overload stamps the
 * UTC time and adds the level, the member and, for the object overloads, the caller object's type
 * name. The private Log then appends the line and drops the oldest past the cap, while
 * GetLogMessages takes a snapshot, all under a lock on the queue itself.
 */
#region

using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

#endregion

namespace Ralrazo.NewCore.Logging
{
    public sealed class Logger
    {
        /// <summary>
        /// Cap on stored lines; once the queue grows past it, the oldest lines are discarded until
        /// exactly this many remain.
        /// </summary>
        private const int MaxLogHistory = 200;
        /// <summary>
        /// Time prints as hours, minutes, seconds and ten-thousandths of a second, with the colons
        /// escaped so they print literally; for example, Info(this, "saved") called from method
        /// Save in class Foo yields "[&lt;date&gt; &lt;time&gt;] [&lt;level&gt;] [Foo::Save] ---
        /// saved".
        /// </summary>
        private const string FormatWithType = "[{0:yyyy-MM-dd HH\\:mm\\:ss\\:ffff}] [{1}] [{2}::{3}] --- {4}";
        private const string FormatWithoutType = "[{0:yyyy-MM-dd HH\\:mm\\:ss\\:ffff}] [{1}] [{2}] --- {3}";

        /// <summary>
        /// Lazy&lt;T&gt; in its default mode builds the logger only once, even when several threads
        /// first touch it at the same time.
        /// </summary>
        private static readonly Lazy<Logger> LazyInstance = new Lazy<Logger>(() => new Logger());

        private static Logger Instance
        {
            get { return LazyInstance.Value; }
        }

        /// <summary>
        /// The object overloads call obj.GetType(), so passing null throws NullReferenceException
        /// instead of logging.
        /// </summary>
        public static void Critical(object obj, string message, [CallerMemberName] string member = "",
            [CallerFilePath] string filePath = "", [CallerLineNumber] int line = 0)
        {
            Instance.Log(LogLevel.Critical, obj.GetType(), message, member, filePath, line);
        }

        public static void Critical(string message, [CallerMemberName] string member = "", [CallerFilePath] string filePath = "",
            [CallerLineNumber] int line = 0)
        {
            Instance.Log(LogLevel.Critical, message, member, filePath, line);
        }

        public static void Debug(object obj, string message, [CallerMemberName] string member = "", [CallerFilePath] string filePath = "",
            [CallerLineNumber] int line = 0)
        {
            Instance.Log(LogLevel.Debug, obj.GetType(), message, member, filePath, line);
        }

        public static void Debug(string message, [CallerMemberName] string member = "", [CallerFilePath] string filePath = "",
            [CallerLineNumber] int line = 0)
        {
            Instance.Log(LogLevel.Debug, message, member, filePath, line);
        }

        public static void Error(object obj, string message, [CallerMemberName] string member = "", [CallerFilePath] string filePath = "",
            [CallerLineNumber] int line = 0)
        {
            Instance.Log(LogLevel.Error, obj.GetType(), message, member, filePath, line);
        }

        public static void Error(string message, [CallerMemberName] string member = "", [CallerFilePath] string filePath = "",
            [CallerLineNumber] int line = 0)
        {
            Instance.Log(LogLevel.Error, message, member, filePath, line);
        }

        public static void Info(object obj, string message, [CallerMemberName] string member = "", [CallerFilePath] string filePath = "",
            [CallerLineNumber] int line = 0)
        {
            Instance.Log(LogLevel.Info, obj.GetType(), message, member, filePath, line);
        }

        public static void Info(string message, [CallerMemberName] string member = "", [CallerFilePath] string filePath = "",
            [CallerLineNumber] int line = 0)
        {
            Instance.Log(LogLevel.Info, message, member, filePath, line);
        }

        public static void Warning(object obj, string message, [CallerMemberName] string member = "", [CallerFilePath] string filePath = "",
            [CallerLineNumber] int line = 0)
        {
            Instance.Log(LogLevel.Warning, obj.GetType(), message, member, filePath, line);
        }

        public static void Warning(string message, [CallerMemberName] string member = "", [CallerFilePath] string filePath = "",
            [CallerLineNumber] int line = 0)
        {
            Instance.Log(LogLevel.Warning, message, member, filePath, line);
        }

        /// <summary>
        /// Returns a copy of the logged messages.
        /// </summary>
        /// <returns></returns>
        public static List<string> GetLogMessages()
        {
            List<string> returnList;

            // Copying under the queue's lock keeps a concurrent Enqueue or Dequeue from changing
            // it mid-copy, so callers can enumerate the returned list freely.
            lock (Instance.LogMessages)
            {
                returnList = new List<string>(Instance.LogMessages);
            }

            return returnList;
        }

        public Queue<string> LogMessages { get; private set; }

        private Logger()
        {
            LogMessages = new Queue<string>();
        }

        public void Log(LogLevel level, Type type, string message, string member, string filePath, int line)
        {
            var messageWithDetail = string.Format(FormatWithType, DateTime.UtcNow, level, type.Name, member, message);

            Log(level, messageWithDetail);
        }

        public void Log(LogLevel level, string message, string member, string filePath, int line)
        {
            var messageWithDetail = string.Format(FormatWithoutType, DateTime.UtcNow, level, member, message);

            Log(level, messageWithDetail);
        }

        private void Log(LogLevel level, string message)
        {
            if (message != null)
            {
                lock (LogMessages)
                {
                    LogMessages.Enqueue(message);
                }
            }

            // Runs after every add, so normally at most one line goes: the 201st entry pushes out
            // the first.
            while (LogMessages.Count > MaxLogHistory)
            {
                lock (LogMessages)
                {
                    LogMessages.Dequeue();
                }
            }
        }
    }
}
