/*
 * Settings model serialized with Newtonsoft.Json, combining the two setting interfaces' flags with
 * an optional license block whose key and timing values feed license setup.
 */
using Newtonsoft.Json;
using MELDADEX.Central.Communication.Settings;
using MELDADEX.Communication.Flash.Components;

namespace MELDADEX.Central.Communication.Store.Components
{
    public class MELDEZOStoreSetting : IRMHCSetting, IRMHFlashAdditionalSetting
    {
        #region IRMHCSetting
        /// <summary>
        /// Defaults to true when the setting is absent.
        /// </summary>
        public bool IsLogInitSync { get; set; } = true;
        public bool IsDebugMode { get; set; }

        #endregion IRMHCSetting

        /// <summary>
        /// When null, the property is left out of serialized JSON.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public MELDEZOStoreLicenseSetting LisenceSpring { get; set; }
    }

    public class MELDEZOStoreLicenseSetting
    {
        public string ApiKey { get; set; }
        public string SharedKey { get; set; }
        /// <summary>
        /// No range or unit is checked here; any int value is accepted.
        /// </summary>
        public int WatchDogInterval { get; set; }
        public int PanicHeartbeat { get; set; }
        public int GraceHeartbeat { get; set; }
        public double GracePeriod { get; set; }
    }
}
