/*
 * Defines the TimeCard table, with one relationship from CashierID to Cashier.ID that carries
 * SyncGuidField.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientTimeCardDefinition : MELDEZOClientTableDefinition
{
	public MELDEZOClientTimeCardDefinition() : base("TimeCard")
	{
		Relationships = new TableRelationships
		{
			new TableRelationship("CashierID", "Cashier", "ID", new[] { SyncGuidField })
		};
	}
}
