/*
 * Binds the generic Flash service init argument to the hub configuration and adds nothing else.
 */
using MELDADEX.Communication.Flash.Components.Services.Configurations;

namespace MELDADEX.Communication.Flash.Arguments;

public class MELDADEXFlashHubInitArgument : MELDADEXFlashServiceInitArgument<MELDADEXFlashHubConfig>
{
}
