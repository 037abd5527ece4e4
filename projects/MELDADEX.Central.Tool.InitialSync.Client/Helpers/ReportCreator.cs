/*
 * Writes the sync report, one tab-separated line per entry (type, table, SyncGuid, message).
 * Errors are always written; duplicates and rows the central server lacks only when the store's
 * IsLogInitSync setting is on. Entries that come after Dispose are dropped.
 */
using System;
using System.IO;

namespace MELDADEX.Central.Tool.InitialSync.Client.Helpers
{
    public class ReportCreator : IDisposable
    {
        private readonly StreamWriter writer;
        private readonly bool isLogInitSync;
        private bool disposed;

        public ReportCreator(string reportPath, bool isLogInitSync)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(reportPath)));
            writer = new StreamWriter(reportPath, false) { AutoFlush = true };
            this.isLogInitSync = isLogInitSync;
            Write("Type", "Table", "SyncGuid", "Message");
        }

        public void LogError(string tableName, string message)
        {
            Write("Error", tableName, string.Empty, message);
        }

        public void LogDuplicate(string tableName, string syncGuid, string message)
        {
            if (isLogInitSync) Write("Duplicate", tableName, syncGuid, message);
        }

        public void LogNotFoundInServer(string tableName, string syncGuid, string message)
        {
            if (isLogInitSync) Write("NotFoundInServer", tableName, syncGuid, message);
        }

        public void Dispose()
        {
            lock (writer)
            {
                if (!disposed) writer.Dispose();
                disposed = true;
            }
        }

        private void Write(params string[] fields)
        {
            lock (writer)
            {
                if (!disposed) writer.WriteLine(string.Join("\t", fields));
            }
        }
    }
}
