/*
 * Abstract base with no members that classes extend to become vault entries.
 */
namespace MELDADEX.Framework.Structural
{
    public abstract class MELDADEXVaultEntry : IRMHVaultEntry
    {
    }
}
