/*
 * Tracks one table check as a state, two counters, an ordered log and per-batch failure messages.
 * A checker calls CheckMissing, then one CheckMissingComplete overload, then Sync, then
 * PostjobComplete once for each posted batch, and finally Complete. Each of these steps sets State
 * and appends log lines. A reader polls GetLogs with the number of lines it has already read, so
 * it fetches only the new ones.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Models
{
    public class EntityCheckerReport
    {
        public ConcurrentDictionary<string, string> Exceptions { get; } = new ConcurrentDictionary<string, string>();
        public ConcurrentDictionary<int, string> Logs { get; } = new ConcurrentDictionary<int, string>();

        public string TableName { get; set; }

        public string ModelName { get; set; }

        public EntityCheckerState State { get; set; }

        public DateTime FromDate { get; set; }

        public DateTime ToDate { get; set; }

        public int TotalMissing { get; set;  }
        public int Processed { get; set; }

        public void AppendLog(string message)
        {
            // The key is the count before the line is added, which gives the keys 0, 1, 2 and so
            // on in append order. GetLogs relies on this to index the lines.
            lock (this.Logs)
            {
                this.Logs.TryAdd(this.Logs.Count, message);
            }
        }

        public IEnumerable<string> GetLogs(int from)
        {
            if(from >= this.Logs.Count)
            {
                yield break;
            }

            // Count is read again on every pass, so lines appended during enumeration are returned
            // too. For example, from = 3 with 5 lines yields keys 3 and 4.
            for(var i = from; i< this.Logs.Count; i++ )
            {
                yield return this.Logs[i];
            }
        }
        
        public void CheckMissing()
        {
            this.State = EntityCheckerState.CheckMissing;
            AppendLog("");
            AppendLog("-------------------------------------------------------------------------------------");
            AppendLog("Check missing [ " + this.ModelName + " ]");
        }

        public void CheckMissingComplete<TId>(BoWorkerData<TId> workerData)
        {
            this.State = EntityCheckerState.CheckMissingComplete;
            // IdCollection must not be null here. Its size becomes the total that Processed is
            // measured against.
            this.TotalMissing = workerData.IdCollection.Count;
            AppendLog($"   {this.TotalMissing} total missing found.");
        }

        public void CheckMissingComplete()
        {
            this.State = EntityCheckerState.CheckMissingComplete;
            this.TotalMissing = 0;
            AppendLog($"   {this.TotalMissing} total missing found.");
        }

        public void Complete()
        {
            this.State = EntityCheckerState.SyncComplete;
            // The summary is written only when something was found missing.
            if(this.TotalMissing > 0)
            {
                AppendLog("");
                AppendLog($"   Sync {this.Processed} missing {this.TableName} completed. {this.Exceptions.Count} failed.");
            }
        }

        public void PostjobComplete<Tid>(Tid entityCount, string message)
        {
            var count = 0;
            // The count is parsed from its text form. For example, an int 50 adds 50 to Processed,
            // while a Guid fails to parse and is only logged.
            if(int.TryParse(entityCount?.ToString(), out count))
            {
                Processed += count;
                AppendLog($"       - {count} entities sync completed. {this.Processed}/ {this.TotalMissing} total missing.");
            }
            else
            {
                AppendLog($"       - Failed to convert entityNumber ({entityCount}) to int.");
            }

            if (!string.IsNullOrWhiteSpace(message))
            {
                // The failure is keyed by the text of entityCount, with a numbered suffix added
                // when that key is already taken. Complete reports the number of these entries as
                // failed.
                var key = entityCount.ToString();
                for (var n = 1; !this.Exceptions.TryAdd(key, message); n++)
                {
                    key = $"{entityCount} ({n})";
                }
                AppendLog($"           Failed. Exception: {message}");
            }
        }

        public void Sync(BoWorkerData boWorkerData)
        {
            this.State = EntityCheckerState.Synching;
            AppendLog("");
            AppendLog("   Synching missing " + TableName);
        }
    }
}
