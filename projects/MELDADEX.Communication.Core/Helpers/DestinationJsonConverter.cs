/*
 * Reads and writes Destination values for Json.NET in two shapes. None, single, global
 * distribution and store group destinations are written as a plain string, and all others as an
 * object with StoreID and an optional GCEntity. When reading, strings go through
 * Destination.FromString, and objects are rebuilt field by field.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MELDADEX.Communication.Core.Models;

namespace MELDADEX.Communication.Core.Helpers
{
    public class DestinationJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Destination);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A null Value means a structured token, which is loaded as an object. StoreID must be
            // present, and GCEntity is read only for global catalog destinations, defaulting to
            // empty.
            if (reader.Value == null)
            {
                var jObject = JObject.Load(reader);
                var destination = new Destination
                {
                    StoreID = jObject["StoreID"].Value<int>()
                };

                if (destination.IsGlobalCatalog)
                {
                    destination.GCEntity = jObject["GCEntity"]?.Value<string>() ?? string.Empty;
                }

                return destination;
            }
            var data = reader.Value.ToString();
            return Destination.FromString(data);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var destination = (Destination)value;
            // None is written as the string "-1".
            if (destination == Destination.None)
            {
                writer.WriteValue("-1");
                return;
            }

            if (destination.IsSingleDestination || destination.IsGlobalDistribution || destination.IsStoreGroup)
            {
                writer.WriteValue(destination.ToString());
                return;
            }

            // GCEntity is included only when it is not blank.
            var data = new JObject();
            data.Add("StoreID", JToken.FromObject(destination.StoreID));
            if (!string.IsNullOrWhiteSpace(destination.GCEntity))
            {
                data.Add("GCEntity", JToken.FromObject(destination.GCEntity));
            }

            data.WriteTo(writer);
        }
    }
}
