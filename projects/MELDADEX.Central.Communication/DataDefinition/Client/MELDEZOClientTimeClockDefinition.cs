/*
 * Defines the TimeClock table, with one relationship from CashierID to Cashier.ID that carries
 * SyncGuidField.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientTimeClockDefinition : MELDEZOClientTableDefinition
{
	public MELDEZOClientTimeClockDefinition() : base("TimeClock")
	{
		Relationships = new TableRelationships
		{
			new TableRelationship("CashierID", "Cashier", "ID", new[] { SyncGuidField })
		};
	}
}
