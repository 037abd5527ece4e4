/*
 * Records one table check as a state, a missing total, a processed count, ordered log lines and
 * failure messages keyed by the text of an id. Each step method sets State and appends log lines.
 * PostjobComplete adds one to Processed per entity, and Complete sums up Processed against the
 * failures. GetLogs lets a reader fetch only the lines past an index it already holds.
 */
namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Models
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;

    public class EntityCheckerReport
    {
        public string TableName { get; set ; }

        public EntityCheckerState State { get; set; }

        public DateTime FromDate { get; set; }

        public DateTime ToDate { get; set; }


        public int TotalMissing { get; set; }

        public int Processed { get; set; }

        public ConcurrentDictionary<string, string> Exceptions { get; } = new ConcurrentDictionary<string, string>();

        public ConcurrentDictionary<int, string> Logs { get; } = new ConcurrentDictionary<int, string>();

        public void AppendLog(string message)
        {
            lock (this.Logs)
            {
                // The lock makes reading Count and adding one step, so keys run 0, 1, 2 in append
                // order without collisions between threads. GetLogs indexes by these keys.
                this.Logs.TryAdd(this.Logs.Count, message);
            }
        }

        public IEnumerable<string> GetLogs(int from)
        {
            if (from >= this.Logs.Count)
            {
                yield break;
            }

            // Count is read again on each pass, so lines added while a caller enumerates are
            // returned as well. For example, from 2 with 4 lines yields keys 2 and 3.
            for (int i = from; i < this.Logs.Count; i++)
            {
                yield return this.Logs[i];
            }
        }

        public void CheckMissing()
        {
            this.State = EntityCheckerState.CheckMissing;
            this.AppendLog("");
            this.AppendLog("-------------------------------------------------------------------------------------");
            // TableName must be set before this call, since ToUpper is called on it.
            this.AppendLog("Check missing [ " + this.TableName.ToUpper() + " ]");
        }

        public void CheckMissingComplete<TId>(BoWorkerData<TId> workerData)
        {
            this.State = EntityCheckerState.CheckMissingComplete;
            // IdCollection must not be null. Its size is the total that PostjobComplete shows
            // progress against.
            this.TotalMissing = workerData.IdCollection.Count;
            this.AppendLog($"   {this.TotalMissing} total missing found.");
        }

        public void CheckMissingComplete()
        {
            this.State = EntityCheckerState.CheckMissingComplete;
            this.TotalMissing = 0;
            this.AppendLog($"   {this.TotalMissing} total missing found.");
        }

        public void Complete()
        {
            this.State = EntityCheckerState.SyncComplete;

            if (this.TotalMissing > 0)
            {
                this.AppendLog("");
                this.AppendLog($"   Sync {this.Processed} missing {this.TableName} completed. {this.Exceptions.Count} failed.");
            }
        }

        public void PostjobComplete<Tid>(Tid id, string message)
        {
            this.Processed++;
            this.AppendLog($"       - Sync entity ({id}) completed. {this.Processed}/ {this.TotalMissing} total missing.");

            if (!string.IsNullOrWhiteSpace(message))
            {
                // TryAdd keeps only the first message for an id, so a repeated id is still logged
                // but counts once among the failures that Complete reports.
                this.Exceptions.TryAdd(id.ToString(), message);

                this.AppendLog("           Failed. Exception: " + message);
            }
        }

        public void Sync(BoWorkerData boWorkerData)
        {
            this.State = EntityCheckerState.Synching;
            this.AppendLog("");
            this.AppendLog("   Synching missing " + this.TableName);
        }
    }

    /// <summary>
    /// Each of these three classes fixes the id type of BoWorkerData to int, string or Guid.
    /// </summary>
    public class NumberBoWorkerData : BoWorkerData<int>
    {
    }

    public class StringBoWorkerData : BoWorkerData<string>
    {
    }

    public class SyncGuidBoWorkerData : BoWorkerData<Guid>
    {
    }
}
