/*
 * Root type for every argument passed to Initialize.
 */
namespace MELDADEX.Framework.Arguments
{
    public class MELDADEXArgument
    {
        public MELDADEXArgument()
        {
        }
    }
}
