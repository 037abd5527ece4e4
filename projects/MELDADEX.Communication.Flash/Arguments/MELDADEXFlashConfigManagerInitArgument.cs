/*
 * Holds the settings for starting the Flash config manager: the config file to read, and the type,
 * id and name of the service it serves.
 */
using System;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Framework.Arguments;

namespace MELDADEX.Communication.Flash.Arguments;

/// <summary>
/// Custom argument for <see cref="MELDADEXFlashConfigManager"/> initialization.
/// </summary>
public class MELDADEXFlashConfigManagerInitArgument : MELDADEXManagerInitArgument
{
    public string ConfigFile { get; set; }
    public MELDADEXFlashServiceType ServiceType { get; set; }
    public Guid ServiceId { get; set; }
    public string ServiceName { get; set; }

}
