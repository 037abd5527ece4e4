/*
 * Handles the UpdateBOGroupStatus business command. The JSON parameter is deserialized, copied
 * into a group status feedback package and sent to the background and command extensions whose
 * Name equals its ModuleName. This is the same routing the group status package processor uses for
 * feedback that arrives as packages.
 */
using Newtonsoft.Json;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using System.Threading.Tasks;

namespace MELDADEX.Communication.Flash.Components.Commands;

public class MELDADEXFeedbackBOGroupCommand : MELDADEXFlashCommandProcessor<MELDADEXFeedbackBOGroupCommandInitArgument>
{
    /// <summary>
    /// Gets command's name.
    /// </summary>
    public override string CommandName => "UpdateBOGroupStatus";
    /// <summary>
    /// Processes the command's parameter.
    /// </summary>
    /// <param name="parameter">The parameter.</param>
    /// <returns></returns>
    protected override async Task<bool> OnProcess(string parameter)
    {
        // Returns false with no other effect when the service context is not the custom context
        // holding the extension dictionaries, or when the parameter deserializes to null.
        if (InitArgument.ServiceContext is not MELDADEXFlashCustomServiceContext context)
        {
            return false;
        }

        var data = JsonConvert.DeserializeObject<MELDADEXFeedbackBOGroupParameter>(parameter);
        if (data == null)
        {
            return false;
        }
        var package = new RMHDTOFeedbackBoGroupStatusPackage().Assign(data);
        if (package.ModuleName == null)
        {
            return true;
        }
        if (context.BackgroundExtensions.ContainsKey(package.ModuleName))
        {
            context.BackgroundExtensions[package.ModuleName].FeedbackBoGroupStatus(package);
        }
        if (context.CommandExtensions.ContainsKey(package.ModuleName))
        {
            context.CommandExtensions[package.ModuleName].FeedbackBoGroupStatus(package);
        }

        // True is returned even when no extension matches the module name.
        return true;
    }
}
