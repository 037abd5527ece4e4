/*
 * Wires the store's hub, gateways, business-object processor and custom service into the flash
 * controller. It exposes one controller instance, created on first access, and routes each manager
 * property to its store or shared singleton. After base registration, it adds the store licence to
 * the service provider unless a licence is already registered.
 */
using MELDADEX.Central.Communication.Components;
using MELDADEX.Central.Communication.Store.Components;
using MELDADEX.Central.Communication.Store.Managers;
using MELDADEX.Central.Data.Managers;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Controllers;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Communication.Flash.Events;
using MELDADEX.Communication.Flash.Managers;
using MELDADEX.Framework.License.LicenseSpring;
using MELDADEX.Framework.MVVM;
using MELDADEX.Framework.Structural.Data;
using System;
using System.Threading.Tasks;

namespace MELDADEX.Central.Communication.Store.Controllers
{
    public class MELDEZOStoreController : MELDADEXFlashController<MELDEZOStoreHub, MELDEZOStoreInputGateway, MELDEZOStoreOutputGateway, MELDEZOStoreBOProcessor, MELDEZOStoreCustomService>
    {
        private static MELDEZOStoreController instance;
        /// <summary>
        /// Hides the base Instance; code that reaches the controller through the base type gets the
        /// base singleton instead.
        /// </summary>
        public static new MELDEZOStoreController Instance
        {
            get
            {
                instance ??= new MELDEZOStoreController();
                return instance;
            }
        }
        /// <summary>
        /// Each manager property returns a singleton on every read, so all callers share the same
        /// config, proxy, vault, data, context and cache state.
        /// </summary>
        public override IRMHFlashConfigManager ConfigManager => MELDEZOStoreConfigManager.Instance;

        public override MELDADEXFlashServiceProxyManager ProxyManager => MELDEZOStoreServiceProxyManager.Instance;

        public override MELDADEX.Communication.Flash.Managers.IRMHFlashVaultManager VaultManager => MELDADEXFlashVaultManager.Instance;

        public override IRMHDataManager SqlDataManager => MELDEZODataManager.Instance;

        public override IRMHFlashContext FlashContext => MELDEZOStoreFlashContext.Instance;

        public override IRMHFlashMemoryCacheManager MemoryCacheManager => MELDADEXFlashMemoryCacheManager.Instance;

        protected override async Task<bool> OnVerify()
        {
            return await base.OnVerify();
        }

        protected override void RegisterComponents()
        {
            // The base registers its components first; the check below then sees anything it
            // added.
            base.RegisterComponents();
            // The check is made against the interface, so any licence implementation already
            // registered takes precedence, and calling this again adds nothing.
            if (ServiceProvider.Instance.IsRegistered<IRMHCLicense>() is false)
            {
                ServiceProvider.Instance.RegisterSingleton<IRMHCLicense>(MELDEZOStoreLicense.Instance);
            }
        }
    }
}
