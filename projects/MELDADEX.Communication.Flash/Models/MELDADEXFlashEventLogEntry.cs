/*
 * Holds one transfer event as a log entry: source and target destinations, activity text and last
 * sync time.
 */
using System;
using MELDADEX.Framework.Logger.Models;

namespace MELDADEX.Communication.Flash.Models
{
    public class MELDADEXFlashEventLogEntry : LogEntry
    {
        /// <summary>
        /// LastSync starts at construction time, so every entry carries a timestamp.
        /// </summary>
        public MELDADEXFlashEventLogEntry() { LastSync = DateTime.Now; }
        public Guid Id { get; set; }
        public string? FromDestination { get; set; }
        public string? ToDestination { get; set; }
        public DateTime? LastSync { get; set; }
        public string? Activity { get; set; }
    }
}
