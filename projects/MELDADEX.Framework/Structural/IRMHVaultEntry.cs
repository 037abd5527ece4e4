/*
 * Marker contract for an entry stored in a vault table.
 */
namespace MELDADEX.Framework.Structural
{
    public interface IRMHVaultEntry
    {
    }
}
