/*
 * Defines the RegisterExt table, linking POSProfileID to MELDADEX_POSProfile.ID and RegisterID to
 * Register.ID, both carrying SyncGuidField as their extra field.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientRegisterExtDefinition : MELDEZOClientTableDefinition
{
	public MELDEZOClientRegisterExtDefinition() : base("RegisterExt")
	{
		Relationships = new TableRelationships
		{
			new TableRelationship("POSProfileID", "MELDADEX_POSProfile", "ID", new[] { SyncGuidField }),
			new TableRelationship("RegisterID", "Register", "ID", new[] { SyncGuidField })
		};
	}
}
