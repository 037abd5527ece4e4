/*
 * Defines the TransactionHoldEntry table with eight relationships. They run from
 * TransactionHoldID, ItemID, SalesRepID, ItemTaxID and VoucherID to the ID column of their tables,
 * and from the discount, return and tax-change reason-code columns to ReasonCode.ID. Unlike
 * TransactionEntry, it links ItemTax and not QuantityDiscount or TransactionNumber.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientTransactionHoldEntryDefinition : MELDEZOClientTableDefinition
{
	public MELDEZOClientTransactionHoldEntryDefinition() : base("TransactionHoldEntry")
	{
		Relationships = new TableRelationships
		{
			new TableRelationship("TransactionHoldID", "TransactionHold", "ID", new[] { SyncGuidField }),
			new TableRelationship("ItemID", "Item", "ID", new[] { SyncGuidField }),
			new TableRelationship("SalesRepID", "SalesRep", "ID", new[] { SyncGuidField }),
			new TableRelationship("DiscountReasonCodeID", "ReasonCode", "ID", new[] { SyncGuidField }),
			new TableRelationship("ReturnReasonCodeID", "ReasonCode", "ID", new[] { SyncGuidField }),
			new TableRelationship("TaxChangeReasonCodeID", "ReasonCode", "ID", new[] { SyncGuidField }),
			new TableRelationship("ItemTaxID", "ItemTax", "ID", new[] { SyncGuidField }),
			new TableRelationship("VoucherID", "Voucher", "ID", new[] { SyncGuidField })
		};
	}
}
