/*
 * The sync's console: a header naming the store, database and central server, status lines written
 * as they come, and one line per table written when that table is finished, after which the table
 * counts as reported (the business logic finishes only when every table is reported).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MELDADEX.Central.Tool.InitialSync.Client.Helpers;

namespace MELDADEX.Central.Tool.InitialSync.Client
{
    /// <summary>
    /// Shared through Instance. Status lines go straight to the console, while finished tables are
    /// picked up by a timer every 250 ms and written once each.
    /// </summary>
    public class ConsoleHelper
    {
        /// <summary>
        /// The list doubles as the lock for every read and write of it, since tables are queued
        /// from sync threads while the timer reads it.
        /// </summary>
        private readonly List<TableStatusLine> tableStatusLines = new List<TableStatusLine>();
        private BusinessLogic businessLogic;
        private Timer reportTimer;

        public static ConsoleHelper Instance { get; } = new ConsoleHelper();

        /// <summary>The tables queued since the last Initialize.</summary>
        public List<TableStatusLine> TableStatusLines
        {
            // Returns a copy made under the lock, so callers can enumerate it while other threads
            // keep queuing.
            get { lock (tableStatusLines) return tableStatusLines.ToList(); }
        }

        public void Initialize(BusinessLogic businessLogic)
        {
            this.businessLogic = businessLogic;
            lock (tableStatusLines) tableStatusLines.Clear();
        }

        public void ShowHeader()
        {
            Console.WriteLine("MELDADEX Central - Initial synchronization");
            Console.WriteLine($"Store {businessLogic.StoreID}, database {businessLogic.StoreDatabaseName}, central server {businessLogic.CentralRestServerUrl}");
            Console.WriteLine();
            // Disposing any earlier timer first keeps a repeated ShowHeader from leaving two
            // timers reporting; the new one ticks first after 250 ms, then every 250 ms on a
            // thread-pool thread.
            reportTimer?.Dispose();
            reportTimer = new Timer(_ => ReportFinishedTables(), null, 250, 250);
        }

        public void UpdateStatus(StatusLine statusLine)
        {
            Write(statusLine);
        }

        public void QueueTableStatusLine(TableStatusLine statusLine)
        {
            lock (tableStatusLines) tableStatusLines.Add(statusLine);
        }

        public void ShowComplete(bool isLogInitSync)
        {
            // The timer is stopped before the last pass so that tables finished since its final
            // tick are still written. A tick already running takes the same lock and checks
            // IsReported, so no table is written twice.
            reportTimer?.Dispose();
            ReportFinishedTables();
            Console.WriteLine();
            Console.WriteLine(isLogInitSync
                ? "Initial synchronization completed. Duplicates and rows the Central server lacks are listed in the report."
                : "Initial synchronization completed.");
        }

        private void ReportFinishedTables()
        {
            lock (tableStatusLines)
            {
                foreach (TableStatusLine table in tableStatusLines.Where(t => t.IsFinished && !t.IsReported))
                {
                    // Only the table's newest status line is shown.
                    Write(table.StatusLines.Last());
                    table.IsReported = true;
                }
            }
        }

        private static void Write(StatusLine statusLine)
        {
            // One lock over setting the colour, writing and resetting keeps lines from different
            // threads from taking each other's colour.
            lock (Instance)
            {
                Console.ForegroundColor = statusLine.Status switch
                {
                    ConsoleStatus.Success => ConsoleColor.Green,
                    ConsoleStatus.Warning => ConsoleColor.Yellow,
                    ConsoleStatus.Error => ConsoleColor.Red,
                    _ => Console.ForegroundColor
                };
                Console.WriteLine(statusLine.ToString());
                Console.ResetColor();
            }
        }
    }
}
