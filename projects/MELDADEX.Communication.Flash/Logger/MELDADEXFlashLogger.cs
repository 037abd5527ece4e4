/*
 * Turns errors and transfer events into log entries. Business-object and holder exceptions become
 * detailed entries passed to Log, and any other exception goes to the base handler. Each event is
 * first logged by the base logger and then copied into FlashEventCache as an event entry. YAML
 * output uses the flash pattern, so those detailed entries keep their custom tags.
 */
using System;
using MELDADEX.Communication.Core.Exceptions;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Exceptions;
using MELDADEX.Communication.Flash.Logger.Models;
using MELDADEX.Communication.Flash.Models;
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Logger;
using MELDADEX.Framework.Logger.Models;
using MELDADEX.Framework.Structural;

namespace MELDADEX.Communication.Flash.Logger
{
    public class MELDADEXFlashLogger : MELDADEXLogger, IRMHFlashLogger
    {
        /// <summary>
        /// Optional; when it is null or not yet initialized, events are still logged but not
        /// cached.
        /// </summary>
        public IRMHMemoryCache? FlashEventCache { get; set; }
        protected override void OnInitialize(MELDADEXLoggerInitArgument argument)
        {
            base.OnInitialize(argument);
        }
        protected override YamlLogPattern OnGetYamlLogPattern() => new MELDADEXFlashYamlLogPattern();
        protected override void OnWriteError(Exception ex)
        {
            //if logging BO, then we need serialize bo
            if (ex is MELDEZOBusinessObjectException)
            {
                // The type check above makes the cast non-null, so the business-object constructor
                // always gets an exception.
                LogEntry boLog = new MELDADEXFlashBOExceptionLogEntry(ex as MELDEZOBusinessObjectException);
                Log(boLog);
            }
            else if(ex is MELDEZOBoHolderException)
            {
                LogEntry holderLog = new MELDADEXFlashBOExceptionLogEntry(ex as MELDEZOBoHolderException);
                Log(holderLog);
            }
            else
                base.OnWriteError(ex);
        }
        protected override void OnWriteEvent(string? fromDestination, string? toDestination, string? message)
        {
            // The base write runs first and does not depend on the cache state.
            base.OnWriteEvent(fromDestination, toDestination, message);

            if (FlashEventCache is not null && FlashEventCache.IsInitialized)
            {
                MELDADEXFlashEventLogEntry flashEventLog = new MELDADEXFlashEventLogEntry()
                {
                    FromDestination = fromDestination,
                    ToDestination = toDestination,
                    LastSync = DateTime.Now,
                    Activity = message
                };
                // Each event adds a separate entry to the cache.
                FlashEventCache.Append(flashEventLog);
            }
        }
    }
}
