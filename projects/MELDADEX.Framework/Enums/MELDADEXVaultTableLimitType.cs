/*
 * How a vault table is bounded: not at all, by date, or by count.
 */
namespace MELDADEX.Framework.Enums
{
    public enum MELDADEXVaultTableLimitType
    {
        None,
        Date,
        Count
    }
}
