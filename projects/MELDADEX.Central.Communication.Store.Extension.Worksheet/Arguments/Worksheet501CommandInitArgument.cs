/*
 * Empty init argument type for the Worksheet501 command, adding nothing to its base.
 */
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Framework.Arguments;

namespace MELDADEX.Central.Communication.Store.Extension.Worksheet.Arguments
{
    public class Worksheet501CommandInitArgument : MELDADEXFlashCommandProcessorInitArgument
    {
    }
}
