/*
 * Defines the TransactionEntry table with eight relationships. ItemID, SalesRepID,
 * QuantityDiscountID and VoucherID point at the ID column of their tables. The discount, return
 * and tax-change reason-code columns all point at ReasonCode.ID. TransactionNumber matches
 * Transaction on its TransactionNumber column. Each carries SyncGuidField.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientTransactionEntryDefinition : MELDEZOClientTableDefinition
{
	public MELDEZOClientTransactionEntryDefinition() : base("TransactionEntry")
	{
		Relationships = new TableRelationships
		{
			new TableRelationship("ItemID", "Item", "ID", new[] { SyncGuidField }),
			new TableRelationship("SalesRepID", "SalesRep", "ID", new[] { SyncGuidField }),
			new TableRelationship("DiscountReasonCodeID", "ReasonCode", "ID", new[] { SyncGuidField }),
			new TableRelationship("ReturnReasonCodeID", "ReasonCode", "ID", new[] { SyncGuidField }),
			new TableRelationship("TaxChangeReasonCodeID", "ReasonCode", "ID", new[] { SyncGuidField }),
			new TableRelationship("QuantityDiscountID", "QuantityDiscount", "ID", new[] { SyncGuidField }),
			new TableRelationship("VoucherID", "Voucher", "ID", new[] { SyncGuidField }),
			new TableRelationship("TransactionNumber", "Transaction", "TransactionNumber", new[] { SyncGuidField })
		};
	}
}
