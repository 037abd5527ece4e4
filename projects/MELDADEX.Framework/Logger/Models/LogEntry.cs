/*
 * Timestamped log record. The constructors that take arguments stamp local time, while the
 * parameterless one leaves Time at its default and LogType at Error, the enum's first value.
 */
using System;

namespace MELDADEX.Framework.Logger.Models
{
    public class LogEntry
    {
        public LogEntry()
        {
        }

        public LogEntry(string message)
        {
            Message = message;
            Time = DateTime.Now;
        }

        public LogEntry(LogEntryType type, string message)
        {
            LogType = type;
            Message = message;
            Time = DateTime.Now;
        }

        public LogEntryType LogType { get; set; }
        public DateTime Time { get; set; }
        public string Message { get; set; }
        public string SourceName { get; set; }
    }
}
