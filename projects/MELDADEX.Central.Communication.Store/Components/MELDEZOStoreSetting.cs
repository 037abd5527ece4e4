/*
 * Store settings read through Newtonsoft.Json: the LicenseSpring block is left out of serialized
 * JSON when null, and IsLogInitSync stays true unless the JSON sets it.
 */
using Newtonsoft.Json;
using MELDADEX.Central.Communication.Settings;
using MELDADEX.Communication.Flash.Components;

namespace MELDADEX.Central.Communication.Store.Components
{
    public class MELDEZOStoreSetting : IRMHCSetting, IRMHFlashAdditionalSetting
    {
        //License Spring
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public MELDEZOStoreLicenseSetting LisenceSpring { get; set; }

        public bool IsDebugMode { get; set; }
        public bool IsLogInitSync { get; set; } = true;
    }
}
