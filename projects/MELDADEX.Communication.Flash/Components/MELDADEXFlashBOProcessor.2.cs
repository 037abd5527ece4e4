/*
 * Drains business-object entries from a vault in batches, turns each into SQL commands, runs them
 * against the main database and reports per-object and per-group outcomes. On each processing
 * tick, it works only while the service is Working and the current destination has pending jobs. A
 * batch is then fetched and decompressed, deserialized and converted to commands in parallel, and
 * executed one entry at a time on a single connection with retries. Successful entries are marked
 * processed in the vault together, while every failure goes through ProcessPackageFail, which
 * records it, updates the entry's group and sends feedback to the hub. OnInitialize must run
 * first, since it sets the connection string and vault every later step uses.
 */
using Newtonsoft.Json;
using MELDADEX.Communication.Core.Base.Generators;
using MELDADEX.Communication.Core.Exceptions;
using MELDADEX.Communication.Core.Generators;
using MELDADEX.Communication.Core.Helpers;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Core.Models.Data;
using MELDADEX.Communication.Core.Models.Jobs;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components.Commands;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Communication.Flash.Extensions;
using MELDADEX.Communication.Flash.Managers;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using MELDADEX.Communication.Flash.Models.VaultEntries;
using MELDADEX.Framework.Helpers;
using MELDADEX.Framework.Service.RPC.Components.Base.Services;
using MELDADEX.Framework.Structural.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MELDADEX.Communication.Flash.Components
{
    public class MELDADEXFlashBOProcessor : MELDADEXFlashService<MELDADEXFlashBOProcessorConfig, MELDADEXFlashServiceContext, MELDADEXFlashBOProcessorInitArgument>, IRMHFlashBOProcessor
    {
        private bool shouldProcess = true;
        #region Properties     
        /// <summary>
        /// Virtual so a subclass can supply another generator; the default BOSqlGenerator turns
        /// each deserialized business object into its list of commands in OnProcessBo.
        /// </summary>
        public virtual ISqlGenerator SqlGenerator { get; } = new BOSqlGenerator();
        public IRMHFlashVault Vault { get; private set; }
        public string ConnectionString { get; private set; }
        #endregion

        #region Properties
        public override int CheckUpdateInterval { get { return 1000; } }
        public override int CheckUpdateEpsilon { get { return 20; } }

        #endregion

        #region Protected Methods  
        protected virtual BusinessObjectGroupHolder OnGroupPackageProcessed(BusinessObjectHolder boHolder)
        {
            // The group holder is read after the vault has recorded the entry's outcome, so its
            // counters already include this entry; it is null for entries without a group, and
            // callers use that null to tell grouped from ungrouped entries.
            BusinessObjectGroupHolder groupHolder = Vault.Get<BusinessObjectGroupHolder>(boHolder.GroupId);
            OnGroupPackageProcessed(groupHolder);
            return groupHolder;
        }

        protected virtual void OnGroupPackageProcessed(BusinessObjectGroupHolder groupHolder)
        {
            // Only a finished group is logged here; progress logging for unfinished groups is done
            // by the callers.
            if (groupHolder != null && groupHolder.IsFinish)
            {
                this.Logger.Info($"Group \"{groupHolder.GroupName}\" ({groupHolder.Id}) from {groupHolder.FromDestination} has been processed. Totally {groupHolder.TotalProcessedPackages} packages were processed. {(groupHolder.HasFailed ? $"{groupHolder.TotalFailedPackages} packages failed." : string.Empty)}");
                this.Logger.WriteBoGroupEvent(MELDADEXFlashEventStatus.End, this.CurrentDestination, groupHolder);
            }
        }
        protected override void OnInitialize(MELDADEXFlashBOProcessorInitArgument argument)
        {
            // Base initialization runs first so that Configuration is available for the two reads
            // below.
            base.OnInitialize(argument);
            ConnectionString = this.Configuration.MainDatabaseConnectionString;
            // The vault comes from a shared manager keyed by the vault connection string.
            Vault = MELDADEXFlashVaultManager.Instance.Get(this.Configuration.MainVaultConnectionString);
        }
        protected override async Task<IRMHServiceResult> OnReceived(IRMHDataTransferObject package)
        {
            IRMHServiceResult result = await base.OnReceived(package);
            shouldProcess = true;
            // After the base class handles the incoming package, the service context's package
            // queue is emptied, dropping anything still queued there.
            ServiceContext.PackageQueue.Clear();
            return result;
        }
        protected override bool OnProcessPackage()
        {
            // Returns false without touching the vault unless the service is Working and the
            // pending-jobs count for this destination is non-zero; returning true means a batch
            // was handled.
            if (ServiceContext.State == MELDADEXFlashServiceState.Working && FlashContext.PendingJobsCount[this.CurrentDestination] != 0)
            {
                // At most BoProcessorBatchSize entries are taken; an empty result ends the tick
                // with false.
                var entries = Vault.GetTopAvailableBO(this.Configuration.RuntimeConfig.BoProcessorBatchSize).ToList();
                if (entries.Count == 0) return false;

                ConcurrentDictionary<Guid, List<MELDADEXBoCommand>> commands = new ConcurrentDictionary<Guid, List<MELDADEXBoCommand>>();
                ConcurrentDictionary<Guid, BusinessObject> businessObjects = new ConcurrentDictionary<Guid, BusinessObject>();

                // Both maps are filled with a null slot for every SyncGuid before the parallel
                // pass, so the parallel lambda only overwrites existing keys; entries that share a
                // SyncGuid share one slot.
                for (int i = 0; i < entries.Count; i++)
                {
                    commands.TryAdd(entries[i].SyncGuid, null);
                    businessObjects.TryAdd(entries[i].SyncGuid, null);
                }
                // Decompression, deserialization and command generation run concurrently, so
                // DeserializeEntry, OnProcessBo and the ProcessPackageFail calls they make can run
                // on several threads at once.
                entries.AsParallel().ForAll(entry =>
                {
                    BusinessObject bo = DeserializeEntry(entry);

                    // The business object is stored even when null, so the failure path below can
                    // still read businessObjects for this SyncGuid.
                    businessObjects[entry.SyncGuid] = bo;
                    if (bo != null)
                    {
                        var boCommands = OnProcessBo(entry, bo);
                        commands[entry.SyncGuid] = boCommands;
                    }
                });


                List<BusinessObjectHolder> successEntries = new List<BusinessObjectHolder>();
                using (var connection = new System.Data.SqlClient.SqlConnection(this.ConnectionString))
                {
                    connection.Open();
                    // Execution is sequential and follows the vault's entry order, all on the one
                    // open connection.
                    foreach (var entry in entries)
                    {
                        var cmds = commands[entry.SyncGuid];
                        // A null or empty command list means the entry already failed during
                        // deserialization or generation and was reported there, so it is skipped
                        // here and not added to successEntries.
                        if (cmds == null || cmds.Count == 0) continue;

                        try
                        {
                            RetryHelper.Retry(() =>
                            {
                                // A single command runs directly on the connection; with two or
                                // more, all run in one transaction so a failure part-way leaves
                                // none of them committed.
                                if (cmds.Count == 1)
                                {
                                    AsyncHelper.RunSync(() => cmds[0].ExecuteAsync(connection));
                                }
                                else
                                {
                                    // If a command throws before Commit, disposing the uncommitted
                                    // transaction rolls it back, and the retry runs the whole set
                                    // again in a new transaction.
                                    using (var transaction = connection.BeginTransaction())
                                    {
                                        foreach (var boCommand in cmds)
                                        {
                                            AsyncHelper.RunSync(() => boCommand.ExecuteAsync(transaction));
                                        }
                                        transaction.Commit();
                                    }
                                }
                            }, this.Configuration.RuntimeConfig.FailJobRetryCount);
                        }
                        catch (Exception ex)
                        {
                            // Reached only after RetryHelper.Retry gives up; the entry is recorded
                            // as an SQL error and excluded from the success batch.
                            this.ProcessPackageFail(entry, ex, businessObjects[entry.SyncGuid], JobFailedTypeEnum.SqlError);
                            this.Logger.WriteBoEvent(MELDADEXFlashEventStatus.Failed, entry);
                            continue;
                        }
                        successEntries.Add(entry);
                    }

                }

                // Called even when successEntries is empty, and the method still returns true
                // because a batch was fetched.
                ProcessPackageSuccess(successEntries);
                return true;
            }

            return false;
        }
        protected virtual BusinessObject DeserializeEntry(BusinessObjectHolder entry)
        {
            // Every failure path below reports the entry through ProcessPackageFail with
            // JsonFormat, including a decompression error, and returns null.
            if (entry == null) return null;


            string stringData = string.Empty;
            try
            {
                stringData = DataStringHelper.Decompress(entry.Data);
            }
            catch (Exception ex)
            {
                ProcessPackageFail(entry, ex, JobFailedTypeEnum.JsonFormat);
                return null;
            }

            if (string.IsNullOrWhiteSpace(stringData))
            {
                ProcessPackageFail(entry, JobFailedTypeEnum.JsonFormat);
                return null;
            }

            DataRootObject dto = null;
            BusinessObject boData = null;
            try
            {
                // The text is first tried as a DataRootObject envelope; a parse error is ignored
                // and treated like a missing envelope.
                dto = JsonConvert.DeserializeObject<DataRootObject>(stringData);
            }
            catch { }

            try
            {
                // Without an envelope or its Data, the whole text is read as the business object;
                // otherwise the envelope's Data string holds it.
                if (dto == null || dto.Data == null)
                {
                    boData = JsonConvert.DeserializeObject<BusinessObject>(stringData);
                }
                else
                {
                    boData = JsonConvert.DeserializeObject<BusinessObject>(dto.Data);
                }
                // If deserialization gave null, this assignment throws, the empty catch absorbs
                // it, and the null check below reports the entry.
                boData.IsForwardedJob = entry.IsFowardedJob;
            }
            catch { }

            // A business object with no jobs is treated as malformed, the same as one that failed
            // to parse.
            if (boData == null || boData.Jobs == null || boData.Jobs.Count == 0)
            {
                ProcessPackageFail(entry, JobFailedTypeEnum.JsonFormat);
                return null;
            }
            return boData;
        }

        protected virtual List<MELDADEXBoCommand> OnProcessBo(BusinessObjectHolder entry, BusinessObject bo)
        {
            try
            {
                // Both a null or empty command list and a generator exception are reported as
                // JsonFormat failures and yield null, which the executing loop treats as nothing
                // to run.
                var results = SqlGenerator.GenerateBoCommand(bo);
                if (results == null || results.Count == 0)
                {
                    ProcessPackageFail(entry, JobFailedTypeEnum.JsonFormat);
                    this.Logger.WriteBoEvent(MELDADEXFlashEventStatus.Failed, bo);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                ProcessPackageFail(entry, ex, bo, JobFailedTypeEnum.JsonFormat);
                this.Logger.WriteBoEvent(MELDADEXFlashEventStatus.Failed, bo);
            }
            return null;
        }

        protected virtual void OnFilterJobsForCurrentDestination(JobCollection jobs)
        {
            // Iterates over a copy so jobs can be removed from the live collection; jobs marked
            // Destination.None are kept for every destination.
            foreach (var job in jobs.ToList())
            {
                if (job.Destination != (int)Destination.None && job.Destination != (int)this.CurrentDestination)
                {
                    jobs.Remove(job);
                }
                else
                {
                    // Linked jobs are filtered recursively, but only below jobs that were kept; a
                    // removed job's links go with it.
                    if (job.LinkedJobs != null && job.LinkedJobs.Count > 0)
                    {
                        OnFilterJobsForCurrentDestination(job.LinkedJobs);
                    }
                }
            }
        }
        private void ProcessPackageSuccess(List<BusinessObjectHolder> successEntries)
        {
            // All successful entries are marked processed in the vault before any group is read,
            // so group counters reflect the whole batch.
            Vault.BusinessObjectHolderProcessed(successEntries);
            Dictionary<Guid, BusinessObjectHolder> groupsToProcess = new Dictionary<Guid, BusinessObjectHolder>();
            foreach (var entry in successEntries)
            {
                if (!entry.HasGroup())
                {
                    this.HubProxy.Send(new RMHDTOFeedbackBoStatusPackage(this).Assign(entry));
                    this.Logger.WriteBoEvent(MELDADEXFlashEventStatus.End, entry);
                }
                else
                {
                    if (!groupsToProcess.ContainsKey(entry.GroupId))
                    {
                        // Each group is handled once per batch, using the first of its entries as
                        // the source for the feedback fields.
                        groupsToProcess.Add(entry.GroupId, entry);
                    }
                }
            }

            foreach (var g in groupsToProcess)
            {
                var groupEntry = Vault.Get<BusinessObjectGroupHolder>(g.Key);
                if (groupEntry != null)
                {
                    // The 100-package minimum keeps the divisor at least 1; for example, 250
                    // packages give a divisor of 2, so progress is logged at every even processed
                    // count, and 1000 give every tenth.
                    if (groupEntry.IsFinish || (groupEntry.TotalGroupPackages >= 100 && groupEntry.TotalProcessedPackages % (groupEntry.TotalGroupPackages / 100) == 0))
                    {
                        this.Logger.WriteBoGroupEvent(new RMHDTOFeedbackBoGroupStatusPackage(this).Assign(g.Value).Assign(groupEntry));
                        if (groupEntry.IsFinish)
                        {
                            // A finished group queues an UpdateBOGroupStatus command for Central
                            // under a new Guid.
                            this.HubProxy.AddCommandToHolder("UpdateBOGroupStatus", new MELDADEXFeedbackBOGroupParameter().Assign(g.Value).Assign(groupEntry), Guid.NewGuid(), Destination.Central);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Single-entry form of the success path; unlike the batch form, it logs a finished group
        /// through OnGroupPackageProcessed and sends per-entry feedback only for ungrouped entries.
        /// </summary>
        protected void ProcessPackageSuccess(BusinessObjectHolder firstEntryInDB)
        {
            Vault.BusinessObjectHolderProcessed(firstEntryInDB);
            BusinessObjectGroupHolder groupHolder = OnGroupPackageProcessed(firstEntryInDB);
            if (groupHolder == null)
            {
                this.HubProxy.Send(new RMHDTOFeedbackBoStatusPackage((IRMHFlashService)this).Assign(firstEntryInDB));
            }
            if (groupHolder != null)
            {
                if (groupHolder.IsFinish || (groupHolder.TotalGroupPackages >= 100 && groupHolder.TotalProcessedPackages % (groupHolder.TotalGroupPackages / 100) == 0))
                {
                    this.Logger.WriteBoGroupEvent(new RMHDTOFeedbackBoGroupStatusPackage(this).Assign(firstEntryInDB).Assign(groupHolder));
                    if (groupHolder.IsFinish)
                    {
                        HubProxy.AddCommandToHolder("UpdateBOGroupStatus", new MELDADEXFeedbackBOGroupParameter().Assign(firstEntryInDB).Assign(groupHolder), Guid.NewGuid(), Destination.Central);
                    }
                }
            }
        }
        protected void ProcessPackageFail(BusinessObjectHolder firstEntryInDB, JobFailedTypeEnum jobFailedType)
        {
            // Builds a generic exception naming the entry's SyncGuid and source, then continues
            // through the exception overload.
            ProcessPackageFail(firstEntryInDB, new Exception($"Process Failed. Business object {firstEntryInDB.SyncGuid} from ({firstEntryInDB.Source})"), jobFailedType);
        }

        protected void ProcessPackageFail(BusinessObjectHolder firstEntryInDB, Exception ex, JobFailedTypeEnum jobFailedType)
        {
            this.Logger.Error(ex);
            // The vault records the failure with its type before the group is read, so the group's
            // counters include this failure.
            Vault.BusinessObjectHolderProcessed(firstEntryInDB, ex, jobFailedType);
            BusinessObjectGroupHolder groupHolder = OnGroupPackageProcessed(firstEntryInDB);
            // Feedback carrying the exception is sent for every failed entry, grouped or not,
            // while the group status command is queued only once the group finishes.
            HubProxy.Send(new RMHDTOFeedbackBoStatusPackage(this).Assign(firstEntryInDB).Assign(ex));
            if (groupHolder != null && groupHolder.IsFinish)
            {
                this.Logger.WriteBoGroupEvent(new RMHDTOFeedbackBoGroupStatusPackage(this).Assign(firstEntryInDB).Assign(groupHolder));
                this.HubProxy.AddCommandToHolder("UpdateBOGroupStatus", new MELDADEXFeedbackBOGroupParameter().Assign(firstEntryInDB).Assign(groupHolder), Guid.NewGuid(), Destination.Central);
            }
        }

        protected void ProcessPackageFail(BusinessObjectHolder firstEntryInDB, Exception ex, BusinessObject bo, JobFailedTypeEnum jobFailedType)
        {
            // The wrapped exception, which adds the business object and the raw compressed data,
            // is used only for logging; the vault and the hub receive the original exception.
            MELDEZOBusinessObjectException e = new MELDEZOBusinessObjectException(firstEntryInDB.SyncGuid, bo, firstEntryInDB.Data, ex.Message, ex);
            this.Logger.Error(e);
            Vault.BusinessObjectHolderProcessed(firstEntryInDB, ex, jobFailedType);
            BusinessObjectGroupHolder groupHolder = OnGroupPackageProcessed(firstEntryInDB);

            this.HubProxy.Send(new RMHDTOFeedbackBoStatusPackage(this).Assign(firstEntryInDB).Assign(ex));
            if (groupHolder != null && groupHolder.IsFinish)
            {
                this.Logger.WriteBoGroupEvent(new RMHDTOFeedbackBoGroupStatusPackage(this).Assign(firstEntryInDB).Assign(groupHolder).Assign(ex));
                this.HubProxy.AddCommandToHolder("UpdateBOGroupStatus", new MELDADEXFeedbackBOGroupParameter().Assign(firstEntryInDB).Assign(groupHolder), Guid.NewGuid(), Destination.Central);
            }
        }


        #endregion
    }
}
