/*
 * Error log entry that wraps an exception and mirrors its chain of inner exceptions as nested
 * entries.
 */
using System;

namespace MELDADEX.Framework.Logger.Models
{
    public class ExceptionLogEntry : LogEntry
    {
        public ExceptionLogEntry()
        {
        }

        public Exception Exception { get; set; }

        public ExceptionLogEntry(Exception exception)
            : base(LogEntryType.Error, exception.Message)
        {
            Time = DateTime.Now;
            Exception = exception;
            // The constructor recurses down the chain, so an exception with two nested inner
            // exceptions yields three linked entries.
            if (exception.InnerException != null)
            {
                InnerException = new ExceptionLogEntry(exception.InnerException);
            }
        }

        public ExceptionLogEntry InnerException{get;set;}
    }
}
