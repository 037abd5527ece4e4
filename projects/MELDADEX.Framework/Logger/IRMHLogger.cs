/*
 * Logging contract. A logger is itself an initializable component, started with a logger init
 * argument. It offers level methods, event messages from one destination to another, submission of
 * exception entries, and registration of another logger object.
 */
using MELDADEX.Framework.Arguments;
using System;
using System.Diagnostics;
using MELDADEX.Framework.Structural;
using MELDADEX.Framework.Logger.Models;

namespace MELDADEX.Framework.Logger
{
    public interface IRMHLogger : IRMHInitializableComponent<MELDADEXLoggerInitArgument>
    {
        string SourceName { get; }
        string LogFolder { get; }
        bool IsRollingTraceListener { get; }

        void Debug(string message);

        void Error(string message);

        void Error(Exception ex);

        void Info(string message);

        void Warn(string message);

        void Event(string fromDestination, string toDestination, string message);
        void SubmitExceptionless(ExceptionLogEntry entry);
        void RegisterMsLogger(object logger);
    }
}
