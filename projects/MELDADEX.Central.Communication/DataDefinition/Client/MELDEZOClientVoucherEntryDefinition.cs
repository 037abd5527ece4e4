/*
 * Defines the VoucherEntry table, linking VoucherID, TransactionEntryID, TenderEntryID and
 * voucheronlineID to the ID column of Voucher, TransactionEntry, TenderEntry and voucheronline.
 * Each relationship carries SyncGuidField.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientVoucherEntryDefinition : MELDEZOClientTableDefinition
{
	public MELDEZOClientVoucherEntryDefinition() : base("VoucherEntry")
	{
		Relationships = new TableRelationships
		{
			new TableRelationship("VoucherID", "Voucher", "ID", new[] { SyncGuidField }),
			new TableRelationship("TransactionEntryID", "TransactionEntry", "ID", new[] { SyncGuidField }),
			new TableRelationship("TenderEntryID", "TenderEntry", "ID", new[] { SyncGuidField }),
			new TableRelationship("voucheronlineID", "voucheronline", "ID", new[] { SyncGuidField })
		};
	}
}
