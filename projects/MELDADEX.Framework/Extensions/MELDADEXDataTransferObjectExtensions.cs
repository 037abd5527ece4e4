/*
 * Converts data transfer objects to and from compact, unindented JSON with Newtonsoft.Json.
 */
using Newtonsoft.Json;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Framework.Extensions
{
    public static class MELDADEXDataTransferObjectExtensions
    {
        /// <summary>
        /// Serializes the service parameter.
        /// </summary>
        /// <param name="dto">The dto.</param>
        public static string SerializeDTOParam<T>(this T dto)
            where T : IRMHDataTransferObject
        {
            return JsonConvert.SerializeObject(dto);
        }

        /// <summary>
        /// Deserializes the service parameter.
        /// </summary>
        /// <param name="dtoString">The dto string.</param>
        public static T DeserializeDTOParam<T>(this string dtoString)
            where T : class, IRMHDataTransferObject
        {
            // JSON properties are matched to the type's properties by name; the JSON literal null
            // yields a null result.
            T param = JsonConvert.DeserializeObject<T>(dtoString);
            return param;
        }

        /// <summary>
        /// Untyped overload: deserializes into the concrete MELDADEXDataTransferObject and returns
        /// it through the interface, for callers that do not know the specific DTO type.
        /// </summary>
        public static IRMHDataTransferObject DeserializeDTOParam(this string dtoString)
        {
            return DeserializeDTOParam<MELDADEXDataTransferObject>(dtoString);
        }
    }
}
