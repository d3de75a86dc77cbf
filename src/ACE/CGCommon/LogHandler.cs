using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace ACE.CGCommon
{
    /// <summary>
    /// Log filter level, stored in the registry by name. Undefined marks "not set".
    /// </summary>
    public enum LogLevel
    {
        Undefined,
        Debug,
        Info,
        Error
    }

    /// <summary>
    /// Static front for the registered Log sinks. With no sink registered, lines are dropped.
    /// </summary>
    public static class LogHandler
    {
        private static readonly List<Log> logs = new List<Log>();
        private static string userName = "";

        public static void LogDebug(object source, string method, string text, params object[] values)
        {
            write(LogLevel.Debug, source, method, text, values);
        }

        public static void Log(object source, string method, string text, params object[] values)
        {
            write(LogLevel.Info, source, method, text, values);
        }

        public static void LogError(object source, string method, string text, params object[] values)
        {
            write(LogLevel.Error, source, method, text, values);
        }

        /// <summary>
        /// Tags every later line with the user.
        /// </summary>
        public static void SetUserName(string name)
        {
            userName = name;
        }

        /// <summary>
        /// Waits until each log has written what it was given, then drops the logs.
        /// </summary>
        public static void StopAll()
        {
            Log[] all;
            lock (logs) { all = logs.ToArray(); logs.Clear(); }
            foreach (Log log in all)
                log.Stop();
        }

        internal static void Register(Log log)
        {
            lock (logs) { logs.Add(log); }
        }

        /// <summary>
        /// A string source is a module name; any other source is named by its type.
        /// </summary>
        internal static string SourceName(object source)
        {
            return source == null ? "" : source as string ?? source.GetType().Name;
        }

        private static void write(LogLevel level, object source, string method, string text, object[] values)
        {
            Log[] all;
            lock (logs) { all = logs.ToArray(); }
            if (all.Length == 0) return;

            StringBuilder line = new StringBuilder();
            line.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")).Append(' ')
                .Append(level.ToString().PadRight(5)).Append(" [").Append(Thread.CurrentThread.ManagedThreadId).Append("] ")
                .Append(userName).Append(' ').Append(SourceName(source)).Append('.').Append(method).Append(": ").Append(text);
            foreach (Log log in all)
                log.Write(level, line.ToString(), values);
        }
    }
}
