using NLog;

namespace DORTALOR.Core.Helper
{
    /// <summary>
    /// One log line of the log page; Id grows with each event, so the newest has the highest.
    /// </summary>
    public class LogEventModel
    {
        private static int lastId;

        public LogEventModel(LogEventInfo logEvent)
        {
            Id = Interlocked.Increment(ref lastId);
            Time = logEvent.TimeStamp;
            LogLevel = logEvent.Level;
            LoggerName = logEvent.LoggerName;
            Message = logEvent.Exception == null ? logEvent.FormattedMessage : logEvent.FormattedMessage + " " + logEvent.Exception.Message;
        }

        public int Id { get; }

        public DateTime Time { get; }

        public LogLevel LogLevel { get; }

        public string LoggerName { get; }

        public string Message { get; }
    }
}
