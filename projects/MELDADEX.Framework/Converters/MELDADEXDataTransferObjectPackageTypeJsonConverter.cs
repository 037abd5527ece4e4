/*
 * Reads and writes the package type as its integer in JSON.
 */
using Newtonsoft.Json;
using MELDADEX.Framework.Enums;
using MELDADEX.Framework.Logger;
using System;

namespace MELDADEX.Framework.Converters
{
    public class MELDADEXDataTransferObjectPackageTypeJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(MELDADEXDataTransferObjectPackageType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The parse result is ignored, so null, non-numeric or out-of-range input yields 0,
            // the None value.
            int.TryParse(reader.Value?.ToString(), out int obj);
            return (MELDADEXDataTransferObjectPackageType)obj;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Writes a string such as "2" rather than a JSON number; reading accepts either form.
            writer.WriteValue(value.ToString());
        }
    }
}
