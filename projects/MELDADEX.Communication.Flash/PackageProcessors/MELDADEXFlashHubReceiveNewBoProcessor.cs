/*
 * Stores each received business object for every destination it targets and then tells that
 * destination about it. The combined target is split into single destinations. For each one, a
 * holder goes into every related vault and a one-item notice goes to the local processor or to the
 * output gateways. Error objects aimed at this destination go straight to the hub's custom service
 * instead.
 */
using System.Linq;
using System.Threading.Tasks;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Communication.Flash.Extensions;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using MELDADEX.Communication.Flash.Models.VaultEntries;

namespace MELDADEX.Communication.Flash.PackageProcessors;

public class MELDADEXFlashHubReceiveNewBoProcessor : MELDADEXFlashPackageReceiveNewBoProcessor
{
    public MELDADEXFlashHub Hub => (MELDADEXFlashHub)InitArgument.Service;

    protected override void OnProcessReceiveNewBO(RMHDTOReceiveNewBOPackage package)
    {
        base.OnProcessReceiveNewBO(package);

        // This shortcut returns before any vault insert, so such error objects are never stored or
        // announced.
        if (package.DataRootType == Core.Models.DataRootType.Command
            && FlashContext.BreakdownDestination(package.ToDestination).Contains(Service.CurrentDestination))
        {
            Hub.CustomService.Send(package);

            if (package.RemainingPackage > 0)
            {
                Hub.RequestNewBO(package.FromDestination, 1);
            }

            return;
        }

        foreach (var destination in FlashContext.BreakdownDestination(package.ToDestination))
        {
            // With several destinations, the sender's own destination is skipped so the object is
            // not stored back at its source. A single-destination package is kept even when it
            // targets its sender.
            if (destination == package.FromDestination
                && !package.ToDestination.IsSingleDestination)
            {
                continue;
            }

            var targetVaults = FlashContext.GetRelatedVaults(destination);

            var holder = BuildBOHolder(package, destination);
            // The holder counts as forwarded if the package already was, or if neither the source
            // nor this target is the hub's current destination.
            holder.IsFowardedJob = package.IsForwardedJob
                || (package.FromDestination != Service.CurrentDestination && destination != Service.CurrentDestination);

            foreach (var vault in targetVaults)
            {
                vault.Insert(holder);
            }

            var notify = new RMHDTONotifyBOPackage(Hub)
            {
                ToDestination = destination,
                PackageId = package.PackageId,
                TotalNotifications = 1
            };
            var dto = notify.SerializePackage();
            if (destination == Service.CurrentDestination)
            {
                Logger.WriteBoEvent(MELDADEXFlashEventStatus.Downloaded, package);

                Hub.ProcessBoGroup(package, targetVaults);

                var boProcessor = Hub.GetBoProcessor(destination);
                if (boProcessor is not null)
                {
                    boProcessor.Send(dto);
                }
            }
            else
            {
                foreach (var gateway in Hub.GetOutputGateways(destination))
                {
                    gateway.Send(dto);
                }
            }
        }

        // Each package that reports more remaining asks its source for exactly one more, so the
        // rest arrive one at a time.
        if (package.RemainingPackage > 0)
        {
            Hub.RequestNewBO(package.FromDestination, 1);
        }
    }

    protected virtual BusinessObjectHolder BuildBOHolder(RMHDTOReceiveNewBOPackage package, Core.Models.Destination destination)
    {
        return new BusinessObjectHolder
        {
            Destination = destination
        }.Assign(package);
    }
}
