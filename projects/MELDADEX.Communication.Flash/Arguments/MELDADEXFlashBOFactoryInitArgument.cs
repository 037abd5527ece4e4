using System.Collections.Generic;
using MELDADEX.Communication.Flash.Components;

namespace MELDADEX.Communication.Flash.Arguments;

/// <summary>
/// Custom argument for initializing a BO factory.
/// </summary>
public class MELDADEXFlashBOFactoryInitArgument : MELDADEXFlashComponentInitArgument
{
    public string ConnectionString { get; set; }
    public Dictionary<int, IRMHFlashVault> Vaults { get; set; }
}
