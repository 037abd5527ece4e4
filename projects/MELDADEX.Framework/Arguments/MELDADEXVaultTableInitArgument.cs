/*
 * Empty argument type that adds no members to its base argument.
 */
using MELDADEX.Framework.Structural;

namespace MELDADEX.Framework.Arguments
{
    /// <summary>
    /// Has no body of its own, so it carries only what MELDADEXArgument defines.
    /// </summary>
    public class MELDADEXVaultTableInitArgument : MELDADEXArgument
    {
        
    }
}
