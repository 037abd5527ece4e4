/*
 * Round-trips component configurations as JSON text with Newtonsoft.Json: Serialize writes
 * indented JSON and Deserialize reads it back into the requested config type, so the output of one
 * is input for the other.
 */
using Newtonsoft.Json;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Framework.Extensions
{
    public static class MELDADEXComponentConfigExtension
    {
        public static string Serialize<T>(this T config)
            where T : MELDADEXComponentConfig
        {
            return JsonConvert.SerializeObject(config, Formatting.Indented);
        }

        public static T Deserialize<T>(this string config)
            where T : MELDADEXComponentConfig
        {
            return JsonConvert.DeserializeObject<T>(config);
        }
    }
}
