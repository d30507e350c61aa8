/*
 * Passes each message to every registered logger whose minimum level is at or below the message's
 * level, through the shared Main instance. Targets are copied under the lock and written outside
 * it, so writing never holds the lock.
 */
using System;
using System.Collections.Generic;

namespace Telmeria.Utility
{
    public class Log
    {
        public static Log Main { get; } = new Log();

        private readonly List<Tuple<LogLevel, ILogger>> loggers = new List<Tuple<LogLevel, ILogger>>();

        public void AddLogger(LogLevel minLevel, ILogger logger)
        {
            lock (loggers)
            {
                loggers.Add(Tuple.Create(minLevel, logger));
            }
        }

        public void Info(string format, params object[] args) { Write(LogLevel.Info, format, args); }
        public void Warn(string format, params object[] args) { Write(LogLevel.Warn, format, args); }
        public void Error(string format, params object[] args) { Write(LogLevel.Error, format, args); }
        public void Fatal(string format, params object[] args) { Write(LogLevel.Fatal, format, args); }

        private void Write(LogLevel level, string format, object[] args)
        {
            // Without args the format is used verbatim, so braces in a plain message can't make
            // string.Format throw.
            string message = args.Length > 0 ? string.Format(format, args) : format;
            List<Tuple<LogLevel, ILogger>> targets;
            lock (loggers)
            {
                targets = loggers.FindAll(l => l.Item1 <= level);
            }
            foreach (Tuple<LogLevel, ILogger> target in targets)
            {
                target.Item2.Write(level, message);
            }
        }
    }
}
