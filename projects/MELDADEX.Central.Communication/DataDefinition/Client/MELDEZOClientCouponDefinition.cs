/*
 * Describes the client Coupon table with a single relationship that starts from its SyncGUID
 * column and lists SyncGuidField.
 */
using MELDADEX.Communication.Core.Base.DataDefinition;

namespace MELDADEX.Central.Communication.DataDefinition.Client;

public sealed class MELDEZOClientCouponDefinition : MELDEZOClientTableDefinition
{
    public MELDEZOClientCouponDefinition() : base(nameof(Coupon))
    {
        TableRelationships relationships = new();
        // The target table and column here are literal strings, so the compiler does not check
        // them against any type.
        relationships.Add(new TableRelationship(nameof(Coupon.SyncGUID), "SyncGU",
            "ID", new[] { SyncGuidField }));

        Relationships = relationships;
    }
}
