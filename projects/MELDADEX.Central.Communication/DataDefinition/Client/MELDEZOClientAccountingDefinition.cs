/*
 * Declares the client Accounting table with an empty relationship set, so it carries only the base
 * sync settings.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientAccountingDefinition : MELDEZOClientTableDefinition
{
    public MELDEZOClientAccountingDefinition() : base(nameof(Accounting))
    {
        Relationships = new TableRelationships();
    }
}
