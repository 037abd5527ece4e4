/*
 * Defines the TaxEntry table, linking TaxID to Tax.ID and TransactionEntryID to
 * TransactionEntry.ID. TransactionNumber matches Transaction on its TransactionNumber column
 * rather than on ID.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientTaxEntryDefinition : MELDEZOClientTableDefinition
{
	public MELDEZOClientTaxEntryDefinition() : base("TaxEntry")
	{
		Relationships = new TableRelationships
		{
			new TableRelationship("TaxID", "Tax", "ID", new[] { SyncGuidField }),
			new TableRelationship("TransactionEntryID", "TransactionEntry", "ID", new[] { SyncGuidField }),
			new TableRelationship("TransactionNumber", "Transaction", "TransactionNumber", new[] { SyncGuidField })
		};
	}
}
