/*
 * Adds no members of its own; the command gets its setup through the inherited init argument
 * fields.
 */
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Framework.Structural;

namespace MELDADEX.Central.Communication.Store.Extension.Main.Arguments
{
    public class RandomWeightEAN13CommandInitArgument : MELDADEXFlashCommandProcessorInitArgument
    {
    }
}
