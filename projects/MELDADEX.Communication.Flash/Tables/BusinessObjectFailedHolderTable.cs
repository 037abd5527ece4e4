/*
 * Declares the table for failed business-object holders; it adds nothing to the flash vault table
 * it extends, so its key mapping and duplicate check come from that class.
 */
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.Models.VaultEntries;

namespace MELDADEX.Communication.Flash.Tables
{
	public class BusinessObjectFailedHolderTable : Components.MELDADEXFlashVaultTable<BusinessObjectFailedHolder>
	{
		public BusinessObjectFailedHolderTable(Framework.Structural.IRMHVault vault, LiteDB.LiteDatabase liteDA, LiteDB.LiteDatabase readOnlyLiteDA) : base(vault, liteDA, readOnlyLiteDA)
		{
		}
	}
}
