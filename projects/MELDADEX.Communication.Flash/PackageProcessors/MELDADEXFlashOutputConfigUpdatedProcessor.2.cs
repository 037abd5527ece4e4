/*
 * Applies an updated output gateway configuration. Each destination entry in the package goes to
 * the output wire for that destination, and a wire whose update returns true is handshaked again.
 * The gateway's post-update hook runs once, after the loop.
 */
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Communication.Flash.Models.DTOPackages;

namespace MELDADEX.Communication.Flash.PackageProcessors;

public class MELDADEXFlashOutputConfigUpdatedProcessor : MELDADEXFlashPackageConfigUpdatedProcessor
{
    public MELDADEXFlashOutputGateway OutputGateway => (MELDADEXFlashOutputGateway)Service;

    protected override bool ConfigUpdate(RMHDTOUpdateConfigPackage package)
    {
        var config = package.GetConfig<MELDADEXFlashOutputGatewayConfig>();
        // A package without this config type returns false before any wire is touched, and the
        // hook does not run.
        if (config is null)
        {
            return false;
        }

        foreach (var destCfg in config.Destinations)
        {
            var gate = OutputGateway.GetOutputWire(destCfg.Destination);
            // Destinations with no matching wire are skipped silently.
            if (gate is not null)
            {
                if (gate.ConfigUpdate(destCfg))
                {
                    gate.Handshake();
                }
            }
        }

        OutputGateway.AfterConfigUpdated();
        return true;
    }
}
