/*
 * Init argument for data factories; it adds nothing beyond the logger.
 */
namespace MELDADEX.Framework.Arguments
{
    public class MELDADEXDataFactoryInitArgument : MELDADEXInitArgument
    {
    }
}
