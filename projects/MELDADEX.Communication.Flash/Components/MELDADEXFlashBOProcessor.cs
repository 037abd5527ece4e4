/*
 * Pulls batches of queued business-object holders from the vault, turns each into SQL commands and
 * runs them against the main database, then reports each outcome to the vault, the log and the
 * hub. OnProcessPackage drives the cycle. It parses and converts entries in parallel into two
 * dictionaries keyed by SyncGuid, then runs each entry's commands one entry at a time on one
 * shared connection, with retries, and inside a transaction when there is more than one command.
 * Entries that fail parsing or conversion are reported inside the parallel step and then skipped
 * because their command list is null. Successful entries are marked processed together at the end,
 * while failures are marked as they occur; group progress and completion are reported through
 * OnGroupPackageProcessed and the ProcessPackageSuccess and ProcessPackageFail overloads.
 * OnInitialize must run first, because it sets the connection string and the vault that everything
 * else uses.
 */
using MELDADEX.Communication.Core.Base.Generators;
using MELDADEX.Communication.Core.Exceptions;
using MELDADEX.Communication.Core.Generators;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Core.Models.Data;
using MELDADEX.Communication.Core.Models.Jobs;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components.BaseClasses;
using MELDADEX.Communication.Flash.Components.Commands;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Communication.Flash.Exceptions;
using MELDADEX.Communication.Flash.Extensions;
using MELDADEX.Communication.Flash.Managers;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using MELDADEX.Communication.Flash.Models.VaultEntries;
using MELDADEX.Framework.Helpers;
using MELDADEX.Framework.Structural.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace MELDADEX.Communication.Flash.Components
{
    /// <summary>
    /// Takes Logger, HubProxy, Configuration, ServiceContext, FlashContext and CurrentDestination
    /// from the base service; OnProcessPackage is the overridden step that handles one batch.
    /// </summary>
    public class MELDADEXFlashBOProcessor : MELDADEXFlashService<MELDADEXFlashBOProcessorConfig, MELDADEXFlashServiceContext, MELDADEXFlashBOProcessorInitArgument>, IRMHFlashBOProcessor
    {
        /// <summary>
        /// Turns a parsed business object into its command list; it is created once per processor
        /// instance and is virtual so a derived processor can supply another generator.
        /// </summary>
        public virtual ISqlGenerator SqlGenerator { get; } = new BOSqlGenerator();

        /// <summary>
        /// Looks up the group holder for the entry's GroupId and logs completion if the group is
        /// finished; callers treat a null result as an ungrouped package.
        /// </summary>
        protected virtual BusinessObjectGroupHolder OnGroupPackageProcessed(BusinessObjectHolder boHolder)
        {
            var groupHolder = Vault.Get<BusinessObjectGroupHolder>(boHolder.GroupId);

            OnGroupPackageProcessed(groupHolder);

            return groupHolder;
        }

        /// <summary>
        /// Logs the completion line and the success group event only when the group exists and
        /// reports IsFinish; the failed-package count is appended only when HasFailed is set,
        /// otherwise the message ends with an empty string.
        /// </summary>
        protected virtual void OnGroupPackageProcessed(BusinessObjectGroupHolder groupHolder)
        {
            if (groupHolder != null && groupHolder.IsFinish)
            {
                Logger.Info(string.Format("Group \"{0}\" ({1}) from {2} has been processed. Totally {3} packages were processed. {4}", groupHolder.GroupName, groupHolder.Id, groupHolder.FromDestination, groupHolder.TotalProcessedPackages,
                    groupHolder.HasFailed ? string.Format("{0} packages failed.", groupHolder.TotalFailedPackages) : string.Empty));

                Logger.WriteBoGroupEvent(MELDADEXFlashEventStatus.Processed, CurrentDestination, groupHolder);
            }
        }

        public IRMHFlashVault Vault { get; private set; }

        public string ConnectionString { get; private set; }


        public override int CheckUpdateInterval => 1000;

        public override int CheckUpdateEpsilon => 20;

        private bool shouldProcess = true;

        /// <summary>
        /// Runs the base initialization before reading Configuration, then caches the main database
        /// connection string and obtains the vault for the vault connection string from the vault
        /// manager.
        /// </summary>
        protected override void OnInitialize(MELDADEXFlashBOProcessorInitArgument argument)
        {
            base.OnInitialize(argument);

            ConnectionString = Configuration.MainDatabaseConnectionString;

            Vault = MELDADEXFlashVaultManager.Instance.Get(Configuration.MainVaultConnectionString);
        }

        /// <summary>
        /// After the base handling of an incoming package, clears the service context's package
        /// queue and returns the base result unchanged.
        /// </summary>
        protected override async Task<IRMHServiceResult> OnReceived(IRMHDataTransferObject package)
        {
            var processResult = await base.OnReceived(package);

            shouldProcess = true;

            ServiceContext.PackageQueue.Clear();

            return processResult;
        }

        /// <summary>
        /// Handles one batch. Returns false when the service is not online, nothing is pending for
        /// this destination, the vault has no available entries, or the database connection cannot
        /// be opened. Otherwise it returns true, even if every entry in the batch failed.
        /// </summary>
        protected override bool OnProcessPackage()
        {
            // PendingJobsCount is indexed by CurrentDestination; when it is zero the vault is not
            // queried at all.
            if (ServiceContext.State != MELDADEXFlashServiceState.Ready
                || FlashContext.PendingJobsCount[CurrentDestination] == 0)
            {
                return false;
            }

            // Takes at most BoProcessorBatchSize entries; ToList fixes the set so the parallel
            // pass and the sequential pass work on the same entries in the same order.
            var entryList = Vault.GetTopAvailableBO(Configuration.RuntimeConfig.BoProcessorBatchSize).ToList();

            if (entryList.Count == 0)
            {
                return false;
            }

            // Both dictionaries are seeded with null for every SyncGuid before the parallel pass,
            // so the lambda only overwrites existing keys and the later lookups by SyncGuid always
            // find a slot.
            var commands = new ConcurrentDictionary<Guid, List<MELDADEXBoCommand>>();
            var businessObjects = new ConcurrentDictionary<Guid, BusinessObject>();

            for (var i = 0; i < entryList.Count; i++)
            {
                commands.TryAdd(entryList[i].SyncGuid, null);
                businessObjects.TryAdd(entryList[i].SyncGuid, null);
            }

            // Parsing and command generation run in parallel across entries. DeserializeEntry and
            // OnProcessBo report their own failures and leave the command list null, which the
            // execution loop skips.
            entryList.AsParallel().ForAll(entry =>
            {
                var bo = DeserializeEntry(entry);

                if (bo != null && bo.Group != null)
                {
                    // Copies the group data onto the holder so the success and failure paths can
                    // later write it to the group holder.
                    entry.GroupData = bo.Group.Data;
                }

                businessObjects[entry.SyncGuid] = bo;

                if (bo != null)
                {
                    var boCommands = OnProcessBo(entry, bo);

                    commands[entry.SyncGuid] = boCommands;
                }
            });

            var successEntries = new List<BusinessObjectHolder>();

            // One connection serves the whole batch. If it cannot be opened, the batch is
            // abandoned, and entries not already reported as failed are left unmarked in the
            // vault.
            using (var connection = new SqlConnection(ConnectionString))
            {
                try
                {
                    connection.Open();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);

                    return false;
                }

                foreach (var entry in entryList)
                {
                    // A null list means parsing or generation failed and was already reported, so
                    // the entry must not be reported again.
                    var cmds = commands[entry.SyncGuid];

                    if (cmds == null || cmds.Count == 0)
                    {
                        continue;
                    }

                    try
                    {
                        // Counts attempts so each failed attempt logs its ordinal. The inner catch
                        // rethrows so RetryHelper sees every failure, and an exception that
                        // escapes Retry lands in the outer catch below.
                        var retryCount = 0;

                        RetryHelper.Retry(() =>
                        {
                            retryCount++;

                            try
                            {
                                // A single command runs directly on the connection without a
                                // transaction. Several commands go through ExecuteCommandsAsync so
                                // they commit or roll back together. RunSync blocks the loop,
                                // which keeps entries strictly sequential on the shared
                                // connection.
                                if (cmds.Count == 1)
                                {
                                    AsyncHelper.RunSync(async () =>
                                    {
                                        await cmds[0].ExecuteAsync(connection);
                                    });
                                }
                                else
                                {
                                    AsyncHelper.RunSync(async () =>
                                    {
                                        await ExecuteCommandsAsync(entry, cmds, connection);
                                    });
                                }
                            }
                            catch (Exception)
                            {
                                Logger.WriteBoEvent_RetryFailed(entry, retryCount);

                                throw;
                            }

                        }, Configuration.RuntimeConfig.FailJobRetryCount, Configuration.RuntimeConfig.FailJobRetryInterval);

                        // Reached only when Retry returns without throwing; collected entries are
                        // reported together after the connection is disposed.
                        successEntries.Add(entry);
                    }
                    catch (Exception ex)
                    {
                        // Uses the four-argument overload so the logged exception carries the
                        // parsed object and raw data; the failure type here is None, unlike the
                        // Corrupted type used for parse and generation failures.
                        ProcessPackageFail(entry, ex, businessObjects[entry.SyncGuid], JobFailedTypeEnum.InternalError);
                        Logger.WriteBoEvent(MELDADEXFlashEventStatus.Failed, entry);
                    }

                }
            }

            // Runs even when the list is empty.
            ProcessPackageSuccess(successEntries);

            return true;
        }

        /// <summary>
        /// Splits the day into four-hour blocks by integer division of the local hour. At 14:xx,
        /// 14/4 = 3, so the start is 12 and the end 15, giving "12h15h"; the last block is
        /// "20h23h".
        /// </summary>
        private string GetTimeSegmentCode()
        {
            try
            {
                const int segmentHours = 4;
                DateTime now = DateTime.Now;
                int startHour = (now.Hour / segmentHours) * segmentHours;
                int endHour = startHour + segmentHours - 1;
                if (endHour > 23)
                {
                    endHour = 23;
                }

                return $"{startHour}h{endHour}h";
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Convert SqlCommand parameters into a list string for logging
        /// </summary>
        /// <param name="cmd">SqlCommand</param>
        /// <returns>String containing all parameters and their values</returns>
        private string ToParameterStringList(SqlCommand cmd)
        {
            try
            {
                // Each parameter becomes name=value followed by "; ", and the trailing separator
                // is trimmed, so two parameters give "@a=1; @b='x'". Any exception yields an empty
                // string rather than propagating from logging.
                if (cmd == null || cmd.Parameters.Count == 0)
                {
                    return "";
                }

                StringBuilder result = new StringBuilder();
                foreach (SqlParameter param in cmd.Parameters)
                {
                    // A null Value is mapped to DBNull so it prints as NULL, the same as a
                    // database null.
                    var value = param.Value ?? DBNull.Value;
                    string paramValue = FormatParameterValue(value);
                    result.Append($"{param.ParameterName}={paramValue}; ");
                }

                return result.ToString().TrimEnd(' ', ';');
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Format a parameter value for display in the log
        /// </summary>
        /// <param name="value">The value to format</param>
        /// <returns>Formatted string representation</returns>
        private string FormatParameterValue(object value)
        {
            try
            {
                if (value == DBNull.Value || value == null)
                {
                    return "NULL";
                }

                // Switches on the runtime type name. Strings and DateTimes are quoted with
                // embedded single quotes doubled, so it's becomes 'it''s', and DateTime text
                // follows the current culture's ToString format. Booleans print as 1 or 0, and
                // everything else uses ToString.
                switch (value.GetType().FullName)
                {
                    case "System.String":
                    case "System.DateTime":
                        return $"'{value.ToString().Replace("'", "''")}'";
                    case "System.Boolean":
                        return (bool)value ? "1" : "0";
                    default:
                        return value.ToString();
                }
            }
            catch
            {
                return value.ToString();
            }
        }

        /// <summary>
        /// Writes the prefix, the command text, a new line and the formatted parameter list through
        /// the shared BO logger. Does nothing when the wrapper or its SqlCommand is null, and
        /// swallows any exception.
        /// </summary>
        private void WriteSqlLog(MELDADEXBoCommand boCommand, string strLog)
        {
            try
            {
                if (boCommand != null && boCommand.Command != null)
                {
                    MELDADEXFlashBOLogger.Instance?.Info(strLog + boCommand.Command.CommandText + Environment.NewLine + ToParameterStringList(boCommand.Command));
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Runs all commands of one entry in one transaction on the shared connection and commits
        /// only after every command succeeds. Any failure rolls back and rethrows, so the next
        /// retry attempt starts with none of this attempt's changes applied.
        /// </summary>
        private async Task ExecuteCommandsAsync(BusinessObjectHolder entry, List<MELDADEXBoCommand> cmds, SqlConnection connection)
        {
            using (var transaction = connection.BeginTransaction())
            {
                try
                {
                    // For packages whose name contains this text, commands whose SQL contains
                    // either clean marker run first in their list order, then the rest in list
                    // order. Except uses default equality, so a command reference repeated among
                    // the rest runs once. Other packages run in list order.
                    if (entry != null && entry.PackageName != null && entry.PackageName.Contains("PurchaseAndTransferOrders - Create Matching PO for Store"))
                    {
                        var priorityCmds = cmds.Where(c => c.Command.CommandText.Contains("-- Clean PurchaseOrderEntry") || c.Command.CommandText.Contains("-- Clean POD_OrderEntry")).ToList();
                        var otherCmds = cmds.Except(priorityCmds).ToList();

                        foreach (var cmd in priorityCmds)
                        {
                            await cmd.ExecuteAsync(transaction);
                        }

                        foreach (var cmd in otherCmds)
                        {
                            await cmd.ExecuteAsync(transaction);
                        }
                    }
                    else
                    {
                        foreach (var cmd in cmds)
                        {
                            await cmd.ExecuteAsync(transaction);
                        }
                    }

                    await transaction.CommitAsync();
                }
                catch
                {
                    await transaction.RollbackAsync();

                    throw;
                }
            }
        }

        /// <summary>
        /// Returns null for a null entry without reporting it. A parse exception, or an object with
        /// no jobs, is reported as Corrupted and also returns null, so the caller's null check
        /// covers every failure.
        /// </summary>
        protected virtual BusinessObject DeserializeEntry(BusinessObjectHolder entry)
        {
            if (entry == null)
            {
                return null;
            }

            BusinessObject bo = null;

            try
            {
                bo = BusinessObject.ParseDataString(entry.Data);
            }
            catch (Exception ex)
            {
                ProcessPackageFail(entry, ex, JobFailedTypeEnum.BrokenJob);

                return null;
            }

            if (bo == null || bo.Jobs == null || bo.Jobs.Count == 0)
            {
                ProcessPackageFail(entry, JobFailedTypeEnum.BrokenJob);

                return null;
            }

            // Copies the holder's forwarded flag onto the parsed object.
            bo.IsForwardedJob = entry.IsFowardedJob;

            return bo;
        }


        /// <summary>
        /// Reports Corrupted and logs a fail event both when generation throws and when it yields
        /// no commands, returning null in both cases, so callers only ever get null or a non-empty
        /// list.
        /// </summary>
        protected virtual List<MELDADEXBoCommand> OnProcessBo(BusinessObjectHolder entry, BusinessObject bo)
        {
            try
            {
                var cmds = SqlGenerator.GenerateBoCommand(bo);
                if (cmds == null || cmds.Count == 0)
                {
                    ProcessPackageFail(entry, JobFailedTypeEnum.BrokenJob);

                    Logger.WriteBoEvent(Enums.MELDADEXFlashEventStatus.Failed, bo);

                    return null;
                }
                else
                {
                    return cmds;
                }
            }
            catch (Exception ex)
            {
                ProcessPackageFail(entry, ex, bo, JobFailedTypeEnum.BrokenJob);

                Logger.WriteBoEvent(Enums.MELDADEXFlashEventStatus.Failed, bo);

                return null;
            }
        }

        /// <summary>
        /// Removes, in place, every job whose Destination is neither None nor the current
        /// destination, and recurses into the linked jobs of the jobs it keeps. Iterating a ToList
        /// copy lets Remove change the collection during the loop. With current destination 2, jobs
        /// for None and 2 stay, and a job for 3 is dropped along with its linked jobs.
        /// </summary>
        protected virtual void OnFilterJobsForCurrentDestination(JobCollection jobs)
        {
            var currentDestination = (int)CurrentDestination;

            foreach (var job in jobs.ToList())
            {
                if ((job.Destination != (int)Destination.None) && (job.Destination != currentDestination))
                {
                    jobs.Remove(job);
                }
                else if (job.LinkedJobs != null && job.LinkedJobs.Count > 0)
                {
                    OnFilterJobsForCurrentDestination(job.LinkedJobs);
                }
            }
        }

        /// <summary>
        /// Marks the whole list processed in one vault call, then sends a status package and a
        /// success event for each ungrouped entry. Grouped entries are reduced to the first one
        /// seen per GroupId, so each group is evaluated at most once per batch.
        /// </summary>
        private void ProcessPackageSuccess(List<BusinessObjectHolder> successEntries)
        {
            Vault.BusinessObjectHolderProcessed(successEntries);

            Dictionary<Guid, BusinessObjectHolder> groupBatches = new Dictionary<Guid, BusinessObjectHolder>();

            foreach (var boHolder in successEntries)
            {
                if (!boHolder.HasGroup())
                {
                    HubProxy.Send(new RMHDTOFeedbackBoStatusPackage(this).Assign(boHolder));
                    Logger.WriteBoEvent(MELDADEXFlashEventStatus.Processed, boHolder);
                }
                else if (!groupBatches.ContainsKey(boHolder.GroupId))
                {
                    groupBatches.Add(boHolder.GroupId, boHolder);
                }
            }

            foreach (var group in groupBatches)
            {
                BusinessObjectGroupHolder groupHolder = Vault.Get<BusinessObjectGroupHolder>(group.Key);

                if (groupHolder != null)
                {
                    // Reports when the group is finished. For groups of at least 100 packages, it
                    // also reports each time the processed count is a multiple of one percent of
                    // the total: with 250 packages the step is 250/100 = 2, so counts 2, 4 and 6
                    // report. Smaller groups report only when finished, which also keeps the
                    // divisor from being zero.
                    if (groupHolder.IsFinish || (groupHolder.TotalGroupPackages >= 100 && groupHolder.TotalProcessedPackages % (groupHolder.TotalGroupPackages / 100) == 0))
                    {
                        //Update Group Data
                        groupHolder.Data = group.Value.GroupData;

                        Logger.WriteBoGroupEvent(new RMHDTOFeedbackBoGroupStatusPackage(this).Assign(group.Value).Assign(groupHolder));

                        // Only a finished group queues an UpdateBOGroupStatus command to the hub,
                        // addressed to the command's ToDestination under a fresh Guid.
                        if (groupHolder.IsFinish)
                        {
                            var command = new MELDADEXFeedbackBOGroupParameter().Assign(group.Value).Assign(groupHolder);

                            HubProxy.AddCommandToHolder("UpdateBOGroupStatus", command, Guid.NewGuid(), command.ToDestination);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Single-entry variant. It sends an individual status package only when the entry has no
        /// group holder. Through OnGroupPackageProcessed, a finished group also gets the completion
        /// log line and success event, and the group event written here carries no updated group
        /// data.
        /// </summary>
        protected void ProcessPackageSuccess(BusinessObjectHolder firstEntryInDB)
        {
            Vault.BusinessObjectHolderProcessed(firstEntryInDB);

            var groupHolder = OnGroupPackageProcessed(firstEntryInDB);

            if (groupHolder == null)
            {
                HubProxy.Send(new RMHDTOFeedbackBoStatusPackage(this).Assign(firstEntryInDB));
            }

            if (groupHolder != null)
            {
                if (groupHolder.IsFinish || (groupHolder.TotalGroupPackages >= 100 && groupHolder.TotalProcessedPackages % (groupHolder.TotalGroupPackages / 100) == 0))
                {
                    Logger.WriteBoGroupEvent(new RMHDTOFeedbackBoGroupStatusPackage(this).Assign(firstEntryInDB).Assign(groupHolder));

                    if (groupHolder.IsFinish)
                    {
                        var command = new MELDADEXFeedbackBOGroupParameter().Assign(firstEntryInDB).Assign(groupHolder);

                        HubProxy.AddCommandToHolder("UpdateBOGroupStatus", command, Guid.NewGuid(), command.ToDestination);
                    }
                }
            }
        }

        /// <summary>
        /// Wraps the failure type in an MELDEZOBoHolderException that names the SyncGuid and source,
        /// so this case shares the exception overload's reporting.
        /// </summary>
        protected void ProcessPackageFail(BusinessObjectHolder firstEntryInDB, JobFailedTypeEnum jobFailedType)
        {
            ProcessPackageFail(firstEntryInDB, new MELDEZOBoHolderException(firstEntryInDB, $"Process Failed {jobFailedType}. Business object {firstEntryInDB.SyncGuid} from ({firstEntryInDB.Source})"), jobFailedType);
        }

        /// <summary>
        /// Logs the exception and marks the holder processed with the error and failure type. It
        /// sends a failure status package to the hub whether or not the package is grouped, and
        /// queues UpdateBOGroupStatus once the group is finished.
        /// </summary>
        protected void ProcessPackageFail(BusinessObjectHolder firstEntryInDB, Exception ex, JobFailedTypeEnum jobFailedType)
        {
            Logger.Error(ex);

            Vault.BusinessObjectHolderProcessed(firstEntryInDB, ex, jobFailedType);

            var groupHolder = OnGroupPackageProcessed(firstEntryInDB);

            HubProxy.Send(new RMHDTOFeedbackBoStatusPackage(this).Assign(firstEntryInDB).Assign(ex));

            if (groupHolder != null && groupHolder.IsFinish)
            {
                Logger.WriteBoGroupEvent(new RMHDTOFeedbackBoGroupStatusPackage(this).Assign(firstEntryInDB).Assign(groupHolder));

                var command = new MELDADEXFeedbackBOGroupParameter().Assign(firstEntryInDB).Assign(groupHolder);

                HubProxy.AddCommandToHolder("UpdateBOGroupStatus", command, Guid.NewGuid(), command.ToDestination);
            }
        }

        /// <summary>
        /// Reports like the three-argument overload, but the logged exception wraps the original
        /// with the SyncGuid, parsed object and raw data, and a finished group receives the entry's
        /// GroupData before the event is written. The vault and hub still receive the original
        /// exception.
        /// </summary>
        protected void ProcessPackageFail(BusinessObjectHolder firstEntryInDB, Exception ex, BusinessObject bo, JobFailedTypeEnum jobFailedType)
        {
            var packageException = new MELDEZOBusinessObjectException(firstEntryInDB.SyncGuid, bo, firstEntryInDB.Data, ex.Message, ex);

            Logger.Error(packageException);

            Vault.BusinessObjectHolderProcessed(firstEntryInDB, ex, jobFailedType);

            var groupHolder = OnGroupPackageProcessed(firstEntryInDB);

            HubProxy.Send(new RMHDTOFeedbackBoStatusPackage(this).Assign(firstEntryInDB).Assign(ex));

            if (groupHolder != null && groupHolder.IsFinish)
            {
                groupHolder.Data = firstEntryInDB.GroupData;

                Logger.WriteBoGroupEvent(new RMHDTOFeedbackBoGroupStatusPackage(this).Assign(firstEntryInDB).Assign(groupHolder).Assign(ex));

                var command = new MELDADEXFeedbackBOGroupParameter().Assign(firstEntryInDB).Assign(groupHolder);

                HubProxy.AddCommandToHolder("UpdateBOGroupStatus", command, Guid.NewGuid(), command.ToDestination);
            }
        }


    }
}
