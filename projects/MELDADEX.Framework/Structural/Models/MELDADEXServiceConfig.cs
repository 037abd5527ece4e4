/*
 * Address and name settings for a service.
 */
using Newtonsoft.Json;

namespace MELDADEX.Framework.Structural.Models
{
    public class MELDADEXServiceConfig : MELDADEXComponentConfig
    {
        [JsonProperty]
        public string Url { get; set; }

        [JsonProperty]
        public int Port { get; set; }

        [JsonProperty]
        public string ServiceName { get; set; }

        /// <summary>
        /// A zero port gives Url alone; otherwise the port is appended, so Url "svc" with Port 8080
        /// gives "svc:8080".
        /// </summary>
        public string FullUrl => Port == 0
            ? Url
            : string.Format("{0}:{1}", Url, Port);
    }
}
