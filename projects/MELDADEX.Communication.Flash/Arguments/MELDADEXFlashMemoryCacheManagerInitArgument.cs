/*
 * Extends the framework's memory cache manager argument with the hub configuration, the only
 * Flash-specific setting it carries.
 */
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Communication.Flash.Arguments;

public class MELDADEXFlashMemoryCacheManagerInitArgument : MELDADEXMemoryCacheManagerInitArgument
{
    public MELDADEXFlashHubConfig HubConfig { get; set; }
}
