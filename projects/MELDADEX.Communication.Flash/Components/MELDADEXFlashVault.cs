/*
 * Fronts the main sync store: it queues business-object holders, tracks their groups, and moves
 * failed jobs into a separate failed vault and back. Group counts flow from GroupPackageReceived
 * and the processed methods into the group table. When a held-back group is complete, its packages
 * are released and become available to GetFirstAvailableBO and GetTopAvailableBO. Failed-holder
 * entries are routed through GetTable to the failed vault, which is initialized lazily, and reads
 * of that type return empty while its data file does not exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Communication.Flash.Extensions;
using MELDADEX.Communication.Flash.Models.VaultEntries;
using MELDADEX.Communication.Flash.Tables;
using MELDADEX.Framework.Structural;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Communication.Flash.Components
{
	public class MELDADEXFlashVault : MELDADEXVault<MELDADEXFlashVaultInitArgument>, IRMHFlashVault
	{
		#region Properties

		protected BusinessObjectGroupHolderTable BusinessObjectGroupHolderTable
		{
			get
			{
				if (businessObjectGroupHolderTable is null)
					businessObjectGroupHolderTable = (BusinessObjectGroupHolderTable)GetTable<BusinessObjectGroupHolder>();

				return businessObjectGroupHolderTable;
			}
		}
		protected BusinessObjectHolderTable BusinessObjectHolderTable
		{
			get
			{
				if (businessObjectHolderTable is null)
					businessObjectHolderTable = (BusinessObjectHolderTable)GetTable<BusinessObjectHolder>();

				return businessObjectHolderTable;
			}
		}
		protected virtual MELDADEXFlashFailedVault FailedVault
		{
			get
			{
				// First access initializes the failed vault with this vault's init argument, so
				// both share the location and runtime config.
				if (!failedVault.IsInitialized)
					failedVault.Initialize(InitArgument);

				return failedVault;
			}
		}

		private BusinessObjectGroupHolderTable businessObjectGroupHolderTable;
		private BusinessObjectHolderTable businessObjectHolderTable;
		private MELDADEXFlashFailedVault failedVault = new MELDADEXFlashFailedVault() { UseDifferentReadOnlyDB = false };
		public MELDADEXFlashRuntimeConfig RuntimeConfig => InitArgument.RuntimeConfig;
		#endregion

		#region Methods

		public BusinessObjectGroupHolder GroupPackageProcessed(Guid groupId, bool succeeded)
        {
            return BusinessObjectGroupHolderTable.GroupPackageProcessed(groupId, succeeded);
		}

        public BusinessObjectGroupHolder GroupPackageProcessed(Guid groupId, int totalSuccessed)
        {
			// default is zero here, so only the processed count changes.
			return BusinessObjectGroupHolderTable.GroupPackageProcessed(groupId, totalSuccessed, default);
        }

        public BusinessObjectGroupHolder GroupPackageReceived(BusinessObjectGroup group, Destination fromDestination, Destination toDestination)
        {
			var holder = BusinessObjectGroupHolderTable.GroupPackageReceived(group, fromDestination);

			if (holder is null)
				return default;

			// For a group of 3 packages, the first receive logs Prepare and the third logs
			// Read_End; a one-package group logs both events on the same call.
			if (holder.TotalReceivedPackages == 1)
                Logger.WriteBoGroupEvent(Enums.MELDADEXFlashEventStatus.Downloading, fromDestination, toDestination, group);

			if (holder.TotalReceivedPackages == holder.TotalGroupPackages)
				Logger.WriteBoGroupEvent(Enums.MELDADEXFlashEventStatus.Downloaded, fromDestination, toDestination, group);

			// Held-back packages are released only once every package of the group has arrived.
			if(holder.WaitForAllPackages && holder.TotalReceivedPackages == holder.TotalGroupPackages)
			{
				// Release all packages in this group. No need to wait anymore
				ReleaseWaitingPackages(holder.Id);
			}

            return holder;
        }

        /// <summary>
        /// Get the "oldest" BusinessObjectHolder that is not in any waiting group
        /// </summary>
        public BusinessObjectHolder GetFirstAvailableBO()
        {
            return BusinessObjectHolderTable.GetFirstAvailableBO();
        }

		public IEnumerable<BusinessObjectHolder> GetTopAvailableBO(int count)
		{
			return BusinessObjectHolderTable.GetTopAvailableBO(count);
		}

		public void ReleaseWaitingPackages(Guid groupId)
        {
            BusinessObjectHolderTable.ReleaseWaitingPackages(groupId);
        }

        public void BusinessObjectHolderProcessed(BusinessObjectHolder boHolder)
        {
            if (boHolder.HasGroup())
                GroupPackageProcessed(boHolder.GroupId, true);

            // The holder is deleted by SyncGuid, its document key.
            Delete<BusinessObjectHolder>(boHolder.SyncGuid);
        }

		public void BusinessObjectHolderProcessed(IEnumerable<BusinessObjectHolder> boHolders)
		{
			var groupWithNumberOfPackages = new Dictionary<Guid, int>();

			// All deletes run in one transaction, and group counts are updated only after it
			// completes, once per group with that group's package total.
			using (AutoTransaction())
			{
				foreach (var boHolder in boHolders)
				{
					Delete<BusinessObjectHolder>(boHolder.SyncGuid);

					if (boHolder.HasGroup())
					{
						// For holders in groups A, A and B, this ends with A at 2 and B at 1.
						if (!groupWithNumberOfPackages.ContainsKey(boHolder.GroupId))
						{
							groupWithNumberOfPackages.Add(boHolder.GroupId, 1);
						}
						else
						{
							groupWithNumberOfPackages[boHolder.GroupId]++;
						}
					}

				}
			}

			foreach (var item in groupWithNumberOfPackages)
			{
				GroupPackageProcessed(item.Key, item.Value);
			}
		}

		public void BusinessObjectHolderProcessed(BusinessObjectHolder boHolder, Exception exception, JobFailedTypeEnum jobFailedType)
        {
            if (boHolder.HasGroup())
                GroupPackageProcessed(boHolder.GroupId, false);

            // The failed record is built from the holder and the exception and inserted before the
            // original is deleted, so an insert that throws leaves the holder queued.
            var failedHolder = new BusinessObjectFailedHolder() { JobFailedType = jobFailedType }
                .Assign(boHolder)
                .Assign(exception);

			Insert(failedHolder);

            Delete<BusinessObjectHolder>(boHolder.SyncGuid);
        }

        public bool IsFailedVaultExists()
        {
            // Builds the failed file path from Location and this vault's file name, using the same
            // name change as MELDADEXFlashFailedVault, without initializing the failed vault.
            var dataFile = System.IO.Path.Combine(InitArgument.Location, DataFile.Replace(".DB", ".Failed.DB", StringComparison.InvariantCultureIgnoreCase));
            return System.IO.File.Exists(dataFile);
        }

        public void RetryFailedJob(Guid boId)
        {
            var holder = Get<BusinessObjectFailedHolder>(boId);

            // An unknown id does nothing.
            if (holder is null)
                return;

            // The job goes back to the main queue as a new holder, and only then is its failed
            // record removed.
            var boHolder = new BusinessObjectHolder().Assign(holder);

			Insert(boHolder);

            Delete(holder, boId);
        }

        #region Override

        protected override void OnInitializeTables()
        {
            OnInitializeTable<BusinessObjectHolder, BusinessObjectHolderTable>();
            OnInitializeTable<BusinessObjectGroupHolder, BusinessObjectGroupHolderTable>();
        }

        protected override IRMHVaultTable<TEntry> GetTable<TEntry>()
        {
            // Failed-holder tables live in the failed vault, so requesting one here initializes
            // that vault.
            if (IsFailedJobType<TEntry>())
                return FailedVault.CentralFailedDataPackageTable as IRMHVaultTable<TEntry>;

            return base.GetTable<TEntry>();
        }

        protected override IEnumerable<TEntry> OnGetAll<TEntry>()
        {
            // When the failed file is not on disk, these reads return empty or zero without going
            // further.
            if (IsFailedJobType<TEntry>() && !IsFailedVaultExists())
                return Enumerable.Empty<TEntry>();

            return base.OnGetAll<TEntry>();
        }

        protected override int OnGetCount<TEntry>()
        {
            if (IsFailedJobType<TEntry>() && !IsFailedVaultExists())
                return default;

            return base.OnGetCount<TEntry>();
        }

        protected override IEnumerable<TEntry> OnGetTop<TEntry>(int count)
        {
            if (IsFailedJobType<TEntry>() && !IsFailedVaultExists())
                return Enumerable.Empty<TEntry>();

            return base.OnGetTop<TEntry>(count);
        }
        #endregion

        #region Privates

        private bool IsFailedJobType<TEntry>()
        {
            return typeof(TEntry) == typeof(BusinessObjectFailedHolder);
        }
        #endregion

        #endregion
    }
}
