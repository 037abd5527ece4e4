using MELDADEX.Communication.Core.Models;
using MELDADEX.Framework.Arguments;

namespace MELDADEX.Communication.Flash.Arguments;

/// <summary>
/// Custom argument for initializing a <see cref="MELDADEXFlashService{TConfigArgument}"/>'s proxy.
/// </summary>
public class MELDADEXFlashServiceProxyInitArgument : MELDADEXServiceProxyInitArgument
{
    public Destination FromDestination { get; set; }
}
