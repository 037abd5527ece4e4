/*
 * Empty header type for a vault; its only behaviour is the inherited memberwise cloning.
 */
using MELDADEX.Framework.Structural.BaseClasses;

namespace MELDADEX.Framework.Structural
{
    public class MELDADEXVaultHeader : MELDADEXPocoComponent
    {
    }
}
