/*
 * Passes each package it receives to the output gateway's forwarding path unchanged, with no
 * filtering of its own.
 */
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Framework.Enums;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Communication.Flash.PackageProcessors;

public class MELDADEXFlashOutputForwardBoProcessor : MELDADEXFlashPackageProcessor
{ 
    public MELDADEXFlashOutputGateway OutputGateway => (MELDADEXFlashOutputGateway)InitArgument.Service;
    /// <summary>
    /// Declares the All package type rather than one specific type.
    /// </summary>
    public override MELDADEXDataTransferObjectPackageType PackageType { get; } = MELDADEXDataTransferObjectPackageType.All;

    /// <summary>
    ///     Xử lý gói tin
    /// </summary>
    protected override void OnProcessPackage(IRMHDataTransferObject package)
    {
        OutputGateway.ForwardDTO(package);
    }
}
