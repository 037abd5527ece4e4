/*
 * Defines the Supplier table, with one relationship from CurrencyID to Currency.ID that carries
 * SyncGuidField.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientSupplierDefinition : MELDEZOClientTableDefinition
{
	public MELDEZOClientSupplierDefinition() : base("Supplier")
	{
		Relationships = new TableRelationships
		{
			new TableRelationship("CurrencyID", "Currency", "ID", new[] { SyncGuidField })
		};
	}
}
