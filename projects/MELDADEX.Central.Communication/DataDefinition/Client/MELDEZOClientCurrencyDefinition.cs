/*
 * Declares the client Currency table with an empty relationship set and the base class's sync
 * defaults.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientCurrencyDefinition : MELDEZOClientTableDefinition
{
    public MELDEZOClientCurrencyDefinition() : base(nameof(Currency))
    {
        Relationships = new TableRelationships();
    }
}
