/*
 * Defines the VoucherFormatNumber table, whose only relationship links ItemID to Item.ID and
 * carries SyncGuidField as its extra field.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientVoucherFormatNumberDefinition : MELDEZOClientTableDefinition
{
	public MELDEZOClientVoucherFormatNumberDefinition() : base("VoucherFormatNumber")
	{
		Relationships = new TableRelationships
		{
			new TableRelationship("ItemID", "Item", "ID", new[] { SyncGuidField })
		};
	}
}
