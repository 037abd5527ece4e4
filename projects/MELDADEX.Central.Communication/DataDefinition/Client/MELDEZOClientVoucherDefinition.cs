/*
 * Defines the Voucher table, linking ItemID to Item.ID and voucheronlineID to voucheronline.ID,
 * both relationships carrying SyncGuidField as their extra field.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientVoucherDefinition : MELDEZOClientTableDefinition
{
	public MELDEZOClientVoucherDefinition() : base("Voucher")
	{
		Relationships = new TableRelationships
		{
			new TableRelationship("ItemID", "Item", "ID", new[] { SyncGuidField }),
			new TableRelationship("voucheronlineID", "voucheronline", "ID", new[] { SyncGuidField })
		};
	}
}
