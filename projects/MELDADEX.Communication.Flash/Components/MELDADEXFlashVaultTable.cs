/*
 * Flash tables key entries by SyncGuid. The constructor registers it as the id on LiteDB's global
 * mapper, and validation passes only when no entry with that SyncGuid is stored yet.
 */
using System.Linq.Expressions;
using LiteDB;
using MELDADEX.Communication.Flash.Models.VaultEntries;
using MELDADEX.Framework.Structural;

namespace MELDADEX.Communication.Flash.Components
{
	public class MELDADEXFlashVaultTable<TEntry> : MELDADEXVaultTable<TEntry>
		where TEntry : IRMHFlashVaultEntry
	{
		public MELDADEXFlashVaultTable(IRMHVault vault, LiteDatabase liteDA, LiteDatabase readOnlyLiteDA) : base(vault, liteDA, readOnlyLiteDA)
		{
			// Uses the global mapper, so this mapping applies to TEntry across the whole process.
			BsonMapper.Global.Entity<TEntry>().Id(x => ((IRMHFlashVaultEntry)x).SyncGuid, true);
		}

		protected override string OnGetKeyName()
		{
			return nameof(MELDADEXFlashVaultEntry.SyncGuid);
		}

		protected override bool OnValidate(TEntry entry)
		{
			var exist = false;

			if (Entries.FindById(entry.SyncGuid) != null)
				exist = true;

			return !exist;
		}
	}
}
