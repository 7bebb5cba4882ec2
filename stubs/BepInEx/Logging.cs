// Stand-in for BepInEx's logging (not BepInEx's code): log sources that forward to the listeners registered on Logger.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BepInEx.Logging
{
    [Flags]
    public enum LogLevel
    {
        None = 0,
        Fatal = 1,
        Error = 2,
        Warning = 4,
        Message = 8,
        Info = 16,
        Debug = 32,
        All = Fatal | Error | Warning | Message | Info | Debug
    }

    public class LogEventArgs : EventArgs
    {
        public LogEventArgs(object data, LogLevel level, ILogSource source)
        {
            Data = data;
            Level = level;
            Source = source;
        }

        public object Data { get; }
        public LogLevel Level { get; }
        public ILogSource Source { get; }

        /// <summary>
        /// The source name is not padded here. BepInEx right-aligns it in a field ten characters
        /// wide.
        /// </summary>
        public override string ToString() => $"[{Level,-7}:{Source?.SourceName}] {Data}";
        public string ToStringLine() => ToString() + Environment.NewLine;
    }

    public interface ILogSource : IDisposable
    {
        string SourceName { get; }
        event EventHandler<LogEventArgs> LogEvent;
    }

    public interface ILogListener : IDisposable
    {
        void LogEvent(object sender, LogEventArgs eventArgs);
    }

    public class ManualLogSource : ILogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public string SourceName { get; }
        public event EventHandler<LogEventArgs> LogEvent;

        public void Log(LogLevel level, object data) => LogEvent?.Invoke(this, new LogEventArgs(data, level, this));
        public void LogFatal(object data) => Log(LogLevel.Fatal, data);
        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogMessage(object data) => Log(LogLevel.Message, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogDebug(object data) => Log(LogLevel.Debug, data);

        public void Dispose() => LogEvent = null;
    }

    public class ConsoleLogListener : ILogListener
    {
        /// <summary>
        /// This listener shows every level by default and writes plain lines with
        /// Console.WriteLine. BepInEx's console listener takes its shown levels from BepInEx's own
        /// config and writes to its console with a colour for each level.
        /// </summary>
        public LogLevel DisplayedLogLevel { get; set; } = LogLevel.All;

        public void LogEvent(object sender, LogEventArgs eventArgs)
        {
            if ((eventArgs.Level & DisplayedLogLevel) == 0) return;
            Console.WriteLine(eventArgs.ToString());
        }

        public void Dispose() { }
    }

    public static class Logger
    {
        private static readonly ManualLogSource own = new ManualLogSource("BepInEx");

        // Adding a source hooks its events up to the listeners; removing it unhooks them.
        private sealed class SourceCollection : Collection<ILogSource>
        {
            protected override void InsertItem(int index, ILogSource item)
            {
                base.InsertItem(index, item);
                item.LogEvent += Forward;
            }

            protected override void SetItem(int index, ILogSource item)
            {
                this[index].LogEvent -= Forward;
                base.SetItem(index, item);
                item.LogEvent += Forward;
            }

            protected override void RemoveItem(int index)
            {
                this[index].LogEvent -= Forward;
                base.RemoveItem(index);
            }

            protected override void ClearItems()
            {
                foreach (var s in this) s.LogEvent -= Forward;
                base.ClearItems();
            }
        }

        public static ICollection<ILogListener> Listeners { get; } = new List<ILogListener>();
        public static ICollection<ILogSource> Sources { get; } = new SourceCollection { own };

        public static ManualLogSource CreateLogSource(string sourceName)
        {
            var source = new ManualLogSource(sourceName);
            Sources.Add(source);
            return source;
        }

        public static void Log(LogLevel level, object data) => own.Log(level, data);

        private static void Forward(object sender, LogEventArgs e)
        {
            foreach (var l in new List<ILogListener>(Listeners)) l.LogEvent(sender, e);
        }
    }
}
