/*
 * Defines the ShipTo table, with one relationship from CustomerID to Customer.ID that carries
 * SyncGuidField.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientShipToDefinition : MELDEZOClientTableDefinition
{
	public MELDEZOClientShipToDefinition() : base("ShipTo")
	{
		Relationships = new TableRelationships
		{
			new TableRelationship("CustomerID", "Customer", "ID", new[] { SyncGuidField })
		};
	}
}
