/*
 * Store-side hub that asks central for new business objects once its service arrives, keeps
 * packages from routing back to the store itself, and sends anything without a dedicated gateway
 * to central. It also adds the store's receive-new-business-object processor.
 */
using MELDADEX.Central.Communication.Store.PackageProcessors;
using MELDADEX.Central.Data.Enums;
using MELDADEX.Central.Data.Managers;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MELDADEX.Central.Communication.Store.Components
{
    public class MELDEZOStoreHub : MELDADEXFlashHub
    {
        public MELDEZOStoreHub()
        {

        }
        protected override void OnStateChanged()
        {
            base.OnStateChanged();
            // The request is scheduled on a background task after a 500 ms delay and is not
            // awaited, so state handling returns at once.
            if (ServiceContext.State == MELDADEX.Communication.Flash.Enums.MELDADEXFlashServiceState.Ready)
            {
                Task.Run(async () => {
                    await Task.Delay(500);
                    RequestNewBO(Destination.Central, BRAND.MELDADEX);
                });
                
            }
        }

        protected override IEnumerable<IRMHFlashOutputGatewayProxy> OnGetOutputGateways(Destination destination)
        {
            // Packages addressed to this store get no gateway, so they are never sent back out.
            if (destination == (int)CurrentDestination)
            {
                return new List<IRMHFlashOutputGatewayProxy>();
            }

            var results = base.OnGetOutputGateways(destination);
            if (results is object && results.Any())
            {
                return results;
            }
           
            // A destination with no gateways of its own falls back to central's gateways.
            return base.OnGetOutputGateways(Destination.Central);
        }

        protected override void RegisterPackageProcessors()
        {
            base.RegisterPackageProcessors();
            // Registered after the base processors.
            PackageProcessors.RegisterProcessor(new MELDADEXStoreHubReceiveNewBoProcessor());
          
        }
    }
}
