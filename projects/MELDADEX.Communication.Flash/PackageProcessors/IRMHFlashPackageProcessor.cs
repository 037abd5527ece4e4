/*
 * Defines a flash component that handles one package type, with an async Received that returns a
 * service result and a separate synchronous ProcessPackage step.
 */
using System.Threading.Tasks;
using MELDADEX.Framework.Enums;
using MELDADEX.Framework.Structural.Models;
using MELDADEX.Communication.Flash.Components;

namespace MELDADEX.Communication.Flash.PackageProcessors
{
    public interface IRMHFlashPackageProcessor : IRMHFlashComponent
    {
        MELDADEXDataTransferObjectPackageType PackageType { get; }
        Task<IRMHServiceResult> Received(IRMHDataTransferObject package);
        void ProcessPackage(IRMHDataTransferObject package);
    }
}
