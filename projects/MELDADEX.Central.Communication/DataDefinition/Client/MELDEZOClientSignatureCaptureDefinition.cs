/*
 * Defines the SignatureCapture table, whose only relationship links TenderEntryID to
 * TenderEntry.ID and carries SyncGuidField as its extra field.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientSignatureCaptureDefinition : MELDEZOClientTableDefinition
{
	public MELDEZOClientSignatureCaptureDefinition() : base("SignatureCapture")
	{
		Relationships = new TableRelationships
		{
			new TableRelationship("TenderEntryID", "TenderEntry", "ID", new[] { SyncGuidField })
		};
	}
}
