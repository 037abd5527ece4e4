/*
 * Applies a configuration update package to the output gateway. Each configured destination's wire
 * receives its new settings and re-handshakes when ConfigUpdate reports true. The gateway then
 * runs its post-update step.
 */
using _Configuration = MELDADEX.Communication.Flash.Components.Services.Configurations.MELDADEXFlashOutputGatewayConfig;
using _DestinationConfig = MELDADEX.Communication.Flash.Components.Services.Configurations.MELDADEXFlashDestinationConfig;

using _Gateway = MELDADEX.Communication.Flash.Components.MELDADEXFlashOutputGateway;
using _Package = MELDADEX.Communication.Flash.Models.DTOPackages.RMHDTOUpdateConfigPackage;

namespace MELDADEX.Communication.Flash.PackageProcessors;

public class MELDADEXFlashOutputConfigUpdatedProcessor : MELDADEXFlashPackageConfigUpdatedProcessor
{
    public _Gateway OutputGateway => (_Gateway)this.Service;

    protected override bool ConfigUpdate(_Package package)
    {
        // A null package, or a package whose config resolves to null, returns false and leaves
        // every wire untouched.
        var config = package?.GetConfig<_Configuration>();

        if ( config == null )
            return false;

        foreach ( var destination in config.Destinations )
        {
            var wire = this.OutputGateway.GetOutputWire(destination.Destination);

            // Destinations without an output wire are skipped.
            if ( wire == null )
                continue;

            if ( true == wire.ConfigUpdate(destination) )
                wire.Handshake();
        }

        // This runs even when no wire reported a change.
        this.OutputGateway.AfterConfigUpdated();

        return true;
    }
}
