/*
 * Handles the "UpdateBOGroupStatus" command by ignoring its parameter and reporting success.
 */
using System.Threading.Tasks;

namespace MELDADEX.Communication.Flash.Components.Commands
{
    public class MELDADEXFeedbackBOGroupCommand : MELDADEXFlashCommandProcessor<MELDADEXFeedbackBOGroupCommandInitArgument>
    {
        public override string CommandName
        {
            get { return "UpdateBOGroupStatus"; }
        }

        protected override Task<bool> OnProcess(string parameter)
        {
            // The task is already completed, so code awaiting it carries on at once without
            // waiting.
            return Task.FromResult(true);
        }
    }
}
