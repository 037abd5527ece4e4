/*
 * Carries the store id a forward controller needs when it is initialized.
 */
using MELDADEX.Framework.Arguments;

namespace MELDADEX.Central.FlashBridge.Application.Arguments
{
    public class BOForwardControllerInitArgument : MELDADEXInitArgument
    {
        public int StoreId { get; set; }
    }
}
