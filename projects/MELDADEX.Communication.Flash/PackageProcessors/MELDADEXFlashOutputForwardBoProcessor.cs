/*
 * Declares the All package type and passes each processed package straight to the output gateway's
 * ForwardDTO.
 */
using _Gateway = MELDADEX.Communication.Flash.Components.MELDADEXFlashOutputGateway;

using MELDADEX.Framework.Enums;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Communication.Flash.PackageProcessors;

public class MELDADEXFlashOutputForwardBoProcessor : MELDADEXFlashPackageProcessor
{
    /// <summary>
    /// The service comes from InitArgument, and the explicit cast throws if that service is not an
    /// output gateway.
    /// </summary>
    public _Gateway OutputGateway => (_Gateway)this.InitArgument.Service;

    public override MELDADEXDataTransferObjectPackageType PackageType => MELDADEXDataTransferObjectPackageType.All;

    protected override void OnProcessPackage(IRMHDataTransferObject package)
    {
        this.OutputGateway.ForwardDTO(package);
    }
}
