/*
 * Writes log entries as YAML items appended to a text file, mirrors them to an optional
 * Microsoft.Extensions.Logging logger, and can send exceptions to Exceptionless. Every public call
 * builds a LogEntry and goes through Log, OnWriteLog and WriteText, so SourceName stamping,
 * forwarding and serialization happen in one place. A stopwatch started in OnInitialize marks the
 * next local midnight, and WriteText calls GenerateLogPath once that mark has passed. If appending
 * fails, writing switches to a numbered file in the same folder, and a second failure drops the
 * text silently.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Exceptionless;
using Exceptionless.Models;
using Exceptionless.Models.Data;
using Microsoft.Extensions.Logging;
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Logger.Models;
using MELDADEX.Framework.Structural;
using YamlDotNet.Core;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;
using Exception = System.Exception;


namespace MELDADEX.Framework.Logger
{
    public class MELDADEXLogger : MELDADEXInitializableComponent<MELDADEXLoggerInitArgument>, IRMHLogger
    {
        /// <summary>
        /// Static, so it serializes appends from every logger instance in the process, not just
        /// this one; it does not coordinate with other processes.
        /// </summary>
        private static readonly object fileLock = new object();

        private string logPath;
        private YamlLogPattern yamlLogPattern;
        private ExceptionlessClient exceptionlessClient;
        /// <summary>
        /// Stopwatch reading, in milliseconds, at which the next local midnight falls.
        /// </summary>
        private long nextMs;
        private Stopwatch stopwatch;

        #region Properties

        public string SourceName { get; private set; }


        public string LogFolder { get; private set; }

        public bool IsRollingTraceListener => this.InitArgument.IsRollingTraceListener;

        public string FileName => this.InitArgument.FileName;

        /// <summary>
        /// Created on first use through OnGetYamlLogPattern, so a subclass can supply its own
        /// serializer settings; the same instance is reused afterwards.
        /// </summary>
        protected virtual YamlLogPattern YamlLogPattern
        {
            get
            {
                if (this.yamlLogPattern is null)
                {
                    this.yamlLogPattern = this.OnGetYamlLogPattern();
                }

                return this.yamlLogPattern;
            }
        }

        protected virtual ExceptionlessClient ExceptionlessClient
        {
            get
            {
                if (this.exceptionlessClient is null)
                {
                    this.exceptionlessClient = new ExceptionlessClient();
                }

                return this.exceptionlessClient;
            }
        }

        #endregion
        
        #region Functions

        #region Public

        public void Log(LogEntry entry)
        {
            this.OnWriteLog(entry);
        }

        public void Debug(string message)
        {
            this.OnWriteDebug(message);
        }

        public void Info(string message)
        {
            this.OnWriteInfo(message);
        }

        public void Warn(string message)
        {
            this.OnWriteWarn(message);
        }

        public void Error(string message)
        {
            // Each string error is written twice: first as an Event entry reading "From  to :
            // Error: ..." and then as an Error entry.
            this.Event(string.Empty, string.Empty, "Error: " + message);
            this.OnWriteError(message);
        }

        public void Error(Exception ex)
        {
            // Same double write as the string overload; ex.Message is read first, so ex must not
            // be null.
            this.Event(string.Empty, string.Empty, "Error: " + ex.Message);
            this.OnWriteError(ex);
        }

        public void SubmitExceptionless(ExceptionLogEntry entry)
        {
            if (this.InitArgument.OnlineErrorReporting)
            {
                // The entry is attached as data named LogEntry with a maximum depth of 2, then the
                // queue is processed now rather than left for a later flush.
                entry.Exception.ToExceptionless().AddObject(entry, "LogEntry", 2).Submit();
                this.ExceptionlessClient.ProcessQueue();
            }
        }

        public void Event(string fromDestination, string toDestination, string message)
        {
            this.OnWriteEvent(fromDestination, toDestination, message);
        }

        public void RawText(string text)
        {
            this.OnWriteRawText(text);
        }

        #endregion

        #region Protected

        protected override void OnInitialize(MELDADEXLoggerInitArgument argument)
        {
            base.OnInitialize(argument);

            this.SourceName = argument.SourceName;
            this.LogFolder = argument.Folder;

            // The argument object itself is changed, so FileName and the fallback name in
            // WriteText both see the extension: "app" becomes "app.log".
            if (!System.IO.Path.HasExtension(argument.FileName))
            {
                argument.FileName = $"{argument.FileName}.log";
            }


            // The stopwatch must be running before GenerateLogPath, which reads its elapsed time
            // to place the midnight mark.
            this.stopwatch = new Stopwatch();
            this.stopwatch.Start();
            this.GenerateLogPath();
            this.AddTextListener(this.logPath);

            this.OnInitializeExceptionlessClient();
        }


        private void GenerateLogPath()
        {
            // Elapsed time plus the milliseconds left until midnight. Example: at 22:00 with 0 ms
            // elapsed, 0 + 86,400,000 - 79,200,000 = 7,200,000, so the first rollover comes two
            // hours later.
            this.nextMs = this.stopwatch.ElapsedMilliseconds +
                          (int)System.TimeSpan.FromDays(1).TotalMilliseconds -
                          (long)System.DateTime.Now.TimeOfDay.TotalMilliseconds;

            if (this.IsRollingTraceListener)
            {
                // Takes the parent of the current folder and appends today's yyyy-MM-dd name. The
                // last segment of the configured Folder is therefore replaced, and each later
                // rollover swaps one date folder for a sibling.
                this.LogFolder = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(this.LogFolder),
                    System.DateTime.Now.ToString("yyyy-MM-dd"));
            }

            if (!System.IO.Directory.Exists(this.LogFolder))
            {
                System.IO.Directory.CreateDirectory(this.LogFolder);
            }

            // FileName is used here, not the numbered fallback name, so a rollover also returns
            // writing to the main file.
            this.logPath = System.IO.Path.Combine(this.LogFolder, this.FileName);
        }

        protected virtual void OnInitializeExceptionlessClient()
        {
            this.ExceptionlessClient.Configuration.ApiKey = "YOUR_EXCEPTIONLESS_API_KEY";
            this.ExceptionlessClient.SubmittingEvent += this.ExceptionlessClient_SubmittingEvent;
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            this.ExceptionlessClient.SubmittingEvent -= this.ExceptionlessClient_SubmittingEvent;
        }

        protected virtual YamlLogPattern OnGetYamlLogPattern()
        {
            return new YamlLogPattern();
        }

        protected virtual void OnWriteLog(LogEntry entry)
        {
            // Any SourceName set by the caller is overwritten with this logger's.
            entry.SourceName = this.SourceName; 
            this.WriteLogToMsLogger(entry);
            // A one-element list serializes as a single YAML sequence item, so entries appended
            // one after another read back as one sequence; the leading newline keeps each item on
            // its own lines.
            var text = Environment.NewLine + this.YamlLogPattern.Serializer.Serialize(new List<LogEntry>() { entry });

            this.WriteText(text);
        }

        protected virtual void OnWriteDebug(string message)
        {
            var entry = new LogEntry(LogEntryType.Debug, message);
            
            this.Log(entry);
        }

        protected virtual void OnWriteInfo(string message)
        {
            var entry = new LogEntry(LogEntryType.Info, message);
            this.Log(entry);
        }

        protected virtual void OnWriteRawText(string text)
        {
            this.WriteText(Environment.NewLine + text);
        }

        protected virtual void OnWriteWarn(string message)
        {
            var entry = new LogEntry(LogEntryType.Warning, message);
            this.Log(entry);
        }

        protected virtual void OnWriteError(string message)
        {
            var entry = new LogEntry(LogEntryType.Error,message);
            this.Log(entry);
        }

        protected virtual void OnWriteError(Exception ex)
        {
            var entry = new ExceptionLogEntry(ex);
            this.Log(entry);
            // Written to file first, then handed to SubmitExceptionless, which does nothing unless
            // online reporting is enabled.
            this.SubmitExceptionless(entry);
        }

        protected virtual void OnExceptionLessSubmittingEvent(EventSubmittingEventArgs argument)
        {
            
        }

        protected virtual void OnWriteEvent(string fromDestination, string toDestination, string message)
        {
            var entry = new LogEntry(LogEntryType.Event, $"From {fromDestination} to {toDestination}: {message}");
            this.Log(entry);
        }

        #endregion

        #region Private

        private void AddTextListener(string logPath)
        {
            // Only creates an empty file when none exists; an existing file is left as is, so
            // appends keep its content.
            if (!System.IO.File.Exists(logPath))
            {
                using (var stream = System.IO.File.Create(logPath))
                {
                    stream.Close();
                }
            }
        }

        private void WriteText(string text)
        {
            // Checked on every write, so the path moves to the new day only when something is
            // logged after midnight.
            if (this.stopwatch.ElapsedMilliseconds > this.nextMs)
            {
                this.GenerateLogPath();
            }

            try
            {
                // Recreates the file if it was removed since the last write.
                this.AddTextListener(this.logPath);
                lock (fileLock)
                {
                    System.IO.File.AppendAllText(this.logPath, text);
                }
            }
            catch
            {
                try
                {
                    // The fallback name is the base name plus the number of files already in the
                    // folder plus one. For example, "app.log" in a folder holding 3 files becomes
                    // "app4.log". logPath keeps this value, so later writes go there until the
                    // next rollover.
                    this.logPath = System.IO.Path.Combine(this.LogFolder, string.Format("{0}{1}{2}",
                        System.IO.Path.GetFileNameWithoutExtension(this.InitArgument.FileName),
                        (System.IO.Directory.GetFiles(this.LogFolder).Length + 1),
                        System.IO.Path.GetExtension(this.InitArgument.FileName)));

                    this.AddTextListener(this.logPath);

                    lock (fileLock)
                    {
                        System.IO.File.AppendAllText(this.logPath, text);
                    }
                }
                catch
                {
                    // ignored
                }
            }
        }

        /// <summary>
        /// Only unhandled errors are filtered. Not-found events, errors with code 401 and request
        /// validation exceptions are cancelled. Other unhandled errors with error data reach
        /// OnExceptionLessSubmittingEvent, while events without error data and handled submissions
        /// pass through untouched.
        /// </summary>
        private void ExceptionlessClient_SubmittingEvent(object sender, EventSubmittingEventArgs e)
        {
            if (!e.IsUnhandledError)
            {
                return;
            }

            if (e.Event.IsNotFound())
            {
                e.Cancel = true;
                return;
            }

            Error error = e.Event.GetError();
            if (error == null)
            {
                return;
            }

            if (error.Code == "401" || error.Type == "System.Web.HttpRequestValidationException")
            {
                e.Cancel = true;
                return;
            }
            this.OnExceptionLessSubmittingEvent(e);
        }

        #endregion

        #endregion

        #region Ms Logger

        public ILogger MsLogger { get; internal set; }

        /// <summary>
        /// The as cast gives null for anything that is not an ILogger, which turns forwarding off.
        /// </summary>
        public void RegisterMsLogger(object logger)
        {
            MsLogger = logger as ILogger;
        }
        
        protected void WriteLogToMsLogger(LogEntry logEntry)
        {
            if (MsLogger == null) return;
            // The entry time is prefixed as hours, minutes and seconds, e.g. "[14:05:09] Disk
            // full".
            string msg = $"[{logEntry.Time:HH:mm:ss}] {logEntry.Message}";
            switch (logEntry.LogType)
            {
                case LogEntryType.Info:
                    MsLogger.LogInformation(msg);
                    break;

                case LogEntryType.Warning:
                    MsLogger.LogWarning(msg);
                    break;

                case LogEntryType.Debug:
                    MsLogger.LogDebug(msg);
                    break;

                case LogEntryType.Error:
                    // Exception entries pass their exception to LogError, so the Microsoft logger
                    // receives the exception itself, not only the text.
                    if (logEntry is ExceptionLogEntry)
                        MsLogger.LogError((logEntry as ExceptionLogEntry).Exception, msg);
                    else
                        MsLogger.LogError(msg);
                    break;

                // Event and any other entry types are not forwarded.
                default:
                    return;
            }
        }
        #endregion
    }
}
