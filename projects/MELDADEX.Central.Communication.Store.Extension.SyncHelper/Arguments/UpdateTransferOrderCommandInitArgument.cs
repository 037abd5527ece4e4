/*
 * Declares an init argument type for the transfer-order update command that adds nothing to the
 * inherited flash command processor argument.
 */
using MELDADEX.Communication.Flash.Arguments;

namespace MELDADEX.Central.Communication.Store.Extension.SyncHelper.Arguments
{
    public class UpdateTransferOrderCommandInitArgument : MELDADEXFlashCommandProcessorInitArgument
    {
    }
}
