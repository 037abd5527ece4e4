/*
 * Keeps the proxies a flash service uses to reach the other services of its hub, keyed by the
 * component ID of the service they reach. Initialization builds the proxy to the hub, from the
 * service named in the argument. One manager is shared through Instance.
 */
using System;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Components.Services.Proxies;
using MELDADEX.Framework.Structural;

namespace MELDADEX.Communication.Flash.Managers
{
    public class MELDADEXFlashServiceProxyManager : MELDADEXManagerBase<Guid, IRMHFlashServiceProxy, MELDADEXFlashServiceProxyManagerInitArgument>, IRMHFlashServiceProxyManager
    {
        #region Properties

        private static MELDADEXFlashServiceProxyManager instance;

        public static MELDADEXFlashServiceProxyManager Instance
        {
            get
            {
                if (instance is null)
                    instance = new MELDADEXFlashServiceProxyManager();

                return instance;
            }
        }

        #endregion

        #region Overrides

        protected override void OnInitialize(MELDADEXFlashServiceProxyManagerInitArgument argument)
        {
            base.OnInitialize(argument);

            var hubConfig = argument.HubConfig;
            var hubProxy = new MELDADEXFlashHubProxy();
            hubProxy.Initialize(new MELDADEXFlashHubProxyInitArgument()
            {
                ToServiceConfig = hubConfig,
                ToServiceName = hubConfig.ServiceName,
                Logger = argument.Logger,
                FromServiceID = argument.FromService,
                FromServiceName = argument.ServiceName,
                FromDestination = hubConfig.CurrentDestination,
            });

            Register(hubConfig.ComponentID, hubProxy);
        }

        #endregion
    }
}
