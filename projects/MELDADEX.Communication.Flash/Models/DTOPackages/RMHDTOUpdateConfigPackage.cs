namespace MELDADEX.Communication.Flash.Models.DTOPackages
{
    using Newtonsoft.Json;
    using MELDADEX.Communication.Flash.Components;
    using MELDADEX.Communication.Flash.Components.Services.Configurations;
    using MELDADEX.Communication.Flash.Enums;
    using MELDADEX.Framework.Enums;
    using MELDADEX.Framework.Structural.Models;

    /// <summary>
    /// Represents a package to update config of service
    /// </summary>
    public class RMHDTOUpdateConfigPackage : MELDADEXFlashDTOPackageBase
    {

        /// <summary>
        /// Represents the Package Type
        /// </summary>
        public override MELDADEXDataTransferObjectPackageType PackageType { get; set; } = MELDADEXFlashDTOPackageType.ConfigUpdated;

        /// <summary>
        /// Creates new invalid MELDADEX Flash DTO Package.
        /// </summary>
        public RMHDTOUpdateConfigPackage()
        {

        }

        /// <summary>
        /// Creates new MELDADEX Flash DTO Package from source services.
        /// </summary>
        public RMHDTOUpdateConfigPackage(Components.IRMHFlashService fromService) : base(fromService)
        {

        }

        /// <summary>
        /// Creates new MELDADEX DTO Package from Config
        /// </summary>
        /// <param name="serviceConfig"></param>
        public RMHDTOUpdateConfigPackage(MELDADEXFlashServiceConfig serviceConfig) : base(serviceConfig)
        {

        }

        /// <summary>
        /// Creates new MELDADEX DTO Package from proxy
        /// </summary>
        /// <param name="destProxy"></param>
        public RMHDTOUpdateConfigPackage(IRMHFlashServiceProxy destProxy) : base(destProxy)
        {

        }

        /// <summary>
        /// Configuration of service
        /// </summary>
        public string ServiceConfig { get; set; }

        /// <summary>
        /// Get sub-config
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T GetConfig<T>() where T : MELDADEXComponentConfig
        {

            // Parsed config
            return JsonConvert.DeserializeObject<T>(this.ServiceConfig);

        }

        /// <summary>
        /// Set Config
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="config"></param>
        public void SetConfig<T>(T config) where T : MELDADEXComponentConfig
        {

            // Parsed config to string
            this.ServiceConfig = JsonConvert.SerializeObject(config, Formatting.None);

        }
    }
}
