/*
 * Queues business-object holders ordered by Date and hands out only the ones not waiting for their
 * group. A whole group can be released at once by clearing its wait flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LiteDB;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Models.VaultEntries;
using MELDADEX.Framework.Structural;

namespace MELDADEX.Communication.Flash.Tables
{
	public class BusinessObjectHolderTable : MELDADEXFlashVaultTable<BusinessObjectHolder>
	{
		public BusinessObjectHolderTable(IRMHVault vault, LiteDatabase liteDA, LiteDatabase readOnlyLiteDA) : base(vault, liteDA, readOnlyLiteDA)
		{
			Entries.EnsureIndex(o => o.Date);
		}

		public BusinessObjectHolder GetFirstAvailableBO()
		{
			return ReadOnlyEntries.Query()
				.Where(o => !o.WaitForGroup)
				.OrderBy(o => o.Date)
				.FirstOrDefault();
		}

		public IEnumerable<BusinessObjectHolder> GetTopAvailableBO(int count)
		{
			return ReadOnlyEntries.Query()
				.Where(o => !o.WaitForGroup)
				.OrderBy(o => o.Date)
				.Limit(count)
				.ToList();
		}

		public void ReleaseWaitingPackages(Guid groupId)
		{
			// Clears WaitForGroup on every holder with this GroupId, which makes them visible to
			// both available-BO queries.
			Entries.UpdateMany(o => StopWaiting(o), o => o.GroupId == groupId);
		}

		#region Overrides

		protected override BusinessObjectHolder OnGetFirst()
		{
			// Unlike GetFirstAvailableBO, this ignores WaitForGroup.
			return ReadOnlyEntries.Query().OrderBy(o => o.Date).FirstOrDefault();
		}

		#endregion

		#region Privates

		private BusinessObjectHolder StopWaiting(BusinessObjectHolder holder)
		{
			holder.WaitForGroup = false;

			return holder;
		}

		#endregion
	}
}
