/*
 * Takes a received bo package at the hub and spreads it to the destinations its ToDestination
 * breaks down into. Leaf data that includes this hub's destination goes whole to the hub's custom
 * service. Otherwise, for each target other than the sender, a holder is stored in that target's
 * related vaults, and a one-item notify package is sent. A local target gets it through its bo
 * processor after group processing. A remote target gets it through the hub's output gateways.
 * Every package that says more remain triggers a request for exactly one more.
 */
using System;
using System.Linq;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Communication.Flash.Extensions;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using MELDADEX.Communication.Flash.Models.VaultEntries;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Communication.Flash.PackageProcessors
{
    public class MELDADEXFlashHubReceiveNewBoProcessor : MELDADEXFlashPackageReceiveNewBoProcessor
    {
        public MELDADEXFlashHub Hub => (MELDADEXFlashHub) InitArgument.Service;

        protected override void OnProcessReceiveNewBO(RMHDTOReceiveNewBOPackage package)
        {
            base.OnProcessReceiveNewBO(package);
            // BreakdownDestination is evaluated here and again in the loop below; both checks use
            // the same ToDestination.
            if (package.DataRootType == DataRootType.LeafData && FlashContext.BreakdownDestination(package.ToDestination)
                    .Contains(Service.CurrentDestination))
            {
                Hub.CustomService.Send(package);
            }
            else
            {
                foreach (var toDestination in FlashContext.BreakdownDestination(package.ToDestination))
                {
                    // Skipping the sender keeps an object from being echoed back to where it came
                    // from.
                    if (toDestination != package.FromDestination)
                    {
                        var vaults = FlashContext.GetRelatedVaults(toDestination);

                        var boHolder = BuildBOHolder(package, toDestination);
                        // `&&` binds tighter than `||`. With sender A, this hub C and target B,
                        // A≠C and B≠C make it true, so the holder is marked as relayed. For target
                        // C it stays false unless the package was already forwarded.
                        boHolder.IsFowardedJob = package.IsForwardedJob ||
                                                 package.FromDestination != Service.CurrentDestination &&
                                                 toDestination != Service.CurrentDestination;

                        // The holder goes into the vaults before the notify is sent, so a receiver
                        // that reacts to the notify can find it.
                        foreach (var vault in vaults) vault.Insert(boHolder);

                        // Each notify announces one object under the original PackageId for this
                        // single target.
                        var notifyPackage = new RMHDTONotifyBOPackage(Hub)
                        {
                            ToDestination = toDestination,
                            PackageId = package.PackageId,
                            TotalNotifications = 1
                        };
                        var serializedPackage = notifyPackage.SerializePackage();
                        if (toDestination == Service.CurrentDestination)
                        {
                            Logger.WriteBoEvent(MELDADEXFlashEventStatus.Receiving, package);
                            Hub.ProcessBoGroup(package, vaults);
                            var boProcessor = Hub.GetBoProcessor(toDestination);
                            if (boProcessor != null)
                            {
                                boProcessor.Send(serializedPackage);
                            }
                        }
                        else
                        {
                            foreach (var outputGateway in Hub.GetOutputGateways(toDestination))
                                outputGateway.Send(serializedPackage);
                        }
                    }
                }
            }

            // Requesting one object at a time paces the sender: each arrival that reports
            // RemainingPackage above zero pulls the next.
            if (package.RemainingPackage > 0) Hub.RequestNewBO(package.FromDestination, 1);
        }

        /// <summary>
        /// Sets the target destination and lets Assign fill the holder from the package. Subclasses
        /// can override it to change what gets stored in the vaults.
        /// </summary>
        protected virtual BusinessObjectHolder BuildBOHolder(RMHDTOReceiveNewBOPackage package,
            Destination destination)
        {
            return new BusinessObjectHolder
            {
                Destination = destination
            }.Assign(package);
        }
    }
}
