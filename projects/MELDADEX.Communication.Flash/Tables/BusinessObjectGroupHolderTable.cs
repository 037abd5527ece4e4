/*
 * Tracks package counts for each group. Receiving a package creates the group row or increments
 * it. Processing adds to the processed and failed counts and stamps FinishTime once the row
 * reports finished. Both updates run under the vault's lock for the group id, so the read and the
 * update for one group are not interleaved. Rows are keyed by Id, and the outdated-record cleanup
 * removes finished rows.
 */
using LiteDB;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.Models.VaultEntries;
using System;

namespace MELDADEX.Communication.Flash.Tables
{
	public class BusinessObjectGroupHolderTable : Components.MELDADEXFlashVaultTable<BusinessObjectGroupHolder>
	{
		public BusinessObjectGroupHolderTable(Framework.Structural.IRMHVault vault, LiteDatabase liteDA, LiteDatabase readOnlyLiteDA) : base(vault, liteDA, readOnlyLiteDA)
		{
			// This runs after the base constructor has mapped SyncGuid on the process-wide mapper,
			// so Id becomes the document key for group holders.
			BsonMapper.Global.Entity<BusinessObjectGroupHolder>().Id(x => x.Id, true);
			Entries.EnsureIndex(o => o.Id);
			Entries.EnsureIndex(o => o.SyncGuid);
			SetLimitDate(TimeSpan.FromDays(30), nameof(BusinessObjectGroupHolder.FinishTime));
		}

		public BusinessObjectGroupHolder GroupPackageProcessed(Guid groupId, bool succeeded)
		{
			// A success adds (1, 0) and a failure adds (1, 1), so the processed count always grows
			// by one.
			return GroupPackageProcessed(groupId, 1, succeeded ? 0 : 1);
		}

		public BusinessObjectGroupHolder GroupPackageProcessed(Guid groupId, int totalProcessed, int totalFailed)
		{
			using (Vault.Lock(groupId))
			{
				var entry = Get(groupId);

				if (entry is null)
					return null;

				entry.TotalProcessedPackages += totalProcessed;
				entry.TotalFailedPackages += totalFailed;

				// FinishTime is overwritten on every call made while the group reports finished.
				if (entry.IsFinish)
					entry.FinishTime = DateTime.Now;

				Update(entry);
				return entry;
			}
		}

		public BusinessObjectGroupHolder GroupPackageReceived(BusinessObjectGroup group, Destination fromDestination)
		{
			using (Vault.Lock(group.Id))
			{
				var entry = Get(group.Id);

				if (entry is null)
				{
					entry = new BusinessObjectGroupHolder
					{
						TotalReceivedPackages = 1,
						FromDestination = fromDestination,
					}.Assign(group);
					Insert(entry);
				}
				else
				{
					entry.TotalReceivedPackages++;
					Update(entry);
				}
				return entry;
			}
		}

		#region Methods

		protected override string OnGetKeyName()
		{
			return nameof(BusinessObjectGroupHolder.Id);
		}

		protected override bool OnValidate(BusinessObjectGroupHolder entry)
		{
			var exist = false;

			// The check is by Id, matching the key set in the constructor, instead of the base
			// SyncGuid check.
			if (Entries.FindById(entry.Id) != null)
				exist = true;

			return !exist;
		}

		protected override void OnRemoveOutdateRecord()
		{
			var removeOutdateQryText = $"DELETE {TableName} WHERE {nameof(BusinessObjectGroupHolder.IsFinish)} = True";

			LiteDA.Execute(removeOutdateQryText);
		}

		#endregion

	}
}
