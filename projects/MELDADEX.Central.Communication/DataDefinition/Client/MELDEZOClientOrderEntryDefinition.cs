/*
 * Defines the OrderEntry table with seven relationships. OrderID, ItemID, SalesRepID and VoucherID
 * point at the ID column of Order, Item, SalesRep and Voucher. The discount, return and tax-change
 * reason-code columns all point at ReasonCode.ID. Each relationship carries SyncGuidField.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientOrderEntryDefinition : MELDEZOClientTableDefinition
{
	public MELDEZOClientOrderEntryDefinition() : base("OrderEntry")
	{
		Relationships = new TableRelationships
		{
			new TableRelationship("OrderID", "Order", "ID", new[] { SyncGuidField }),
			new TableRelationship("ItemID", "Item", "ID", new[] { SyncGuidField }),
			new TableRelationship("SalesRepID", "SalesRep", "ID", new[] { SyncGuidField }),
			new TableRelationship("DiscountReasonCodeID", "ReasonCode", "ID", new[] { SyncGuidField }),
			new TableRelationship("ReturnReasonCodeID", "ReasonCode", "ID", new[] { SyncGuidField }),
			new TableRelationship("TaxChangeReasonCodeID", "ReasonCode", "ID", new[] { SyncGuidField }),
			new TableRelationship("VoucherID", "Voucher", "ID", new[] { SyncGuidField })
		};
	}
}
