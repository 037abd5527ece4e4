/*
 * Serializes objects to compact JSON, GZip-compresses text into Base64, reverses that, and wraps
 * data in a version 2 DataRootObject envelope. Compress emits Base64 of a four-byte length prefix
 * followed by the GZip bytes. Decompress and IsCompressed skip those four bytes without reading
 * them and inflate the rest. The object overloads serialize through SerializeBusinessObject and
 * then call the string overload, so every payload shares one encoding.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.IO.Compression;
using System.Text;
using Newtonsoft.Json;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Core.Models.Data;
using MELDADEX.Communication.Core.Models.Field;
using MELDADEX.Communication.Core.Models.Jobs;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Communication.Core.Helpers
{
    public static class DataStringHelper
    {
        public static string SerializeBusinessObject(object businessObject)
        {
            // Null properties and those equal to their type's default, such as 0 or false, are
            // omitted, and enums are written as names.
            return JsonConvert.SerializeObject(businessObject, Formatting.None,
                new JsonSerializerSettings
                {
                    DefaultValueHandling = DefaultValueHandling.Ignore,
                    NullValueHandling = NullValueHandling.Ignore,
                    Converters = new List<JsonConverter> { new Newtonsoft.Json.Converters.StringEnumConverter() }
                });
        }

        public static string Compress(BusinessObject businessObject)
        {
            return Compress(SerializeBusinessObject(businessObject));
        }

        /// <summary>
        /// A string argument binds to Compress(string) instead, so strings are compressed as they
        /// are, not serialized as JSON strings.
        /// </summary>
        public static string Compress(object obj)
        {
            return Compress(SerializeBusinessObject(obj));
        }

        public static string Compress(string command, BusinessCommandParameter parameter)
        {
            // The parameter is serialized into a string nested inside the command's JSON, using
            // default settings rather than SerializeBusinessObject's.
            return Compress(JsonConvert.SerializeObject(new BusinessCommand { CommandName = command, CommandParameter = JsonConvert.SerializeObject(parameter) }));
        }

        public static string Compress(string text)
        {
            // Blank or whitespace-only input compresses to an empty string, which Decompress maps
            // back to empty.
            if (string.IsNullOrWhiteSpace(text))
                return string.Empty;

            byte[] compress;
            using (var input = new MemoryStream(Encoding.UTF8.GetBytes(text)))
            {
                using (var output = new MemoryStream())
                {
                    // leaveOpen keeps output usable after the GZip stream is disposed, and ToArray
                    // runs only after that disposal writes the final block.
                    using (var compressStream = new GZipStream(output, CompressionLevel.Fastest, true))
                    {
                        input.CopyTo(compressStream);
                    }

                    compress = output.ToArray();
                }
            }

            // The prefix holds the compressed length in machine byte order: 100 GZip bytes give a
            // 104-byte buffer whose first four bytes encode 100.
            var gZipBuffer = new byte[compress.Length + 4];
            Buffer.BlockCopy(compress, 0, gZipBuffer, 4, compress.Length);
            Buffer.BlockCopy(BitConverter.GetBytes(compress.Length), 0, gZipBuffer, 0, 4);
            return Convert.ToBase64String(gZipBuffer);
        }

        public static string Decompress(string compressedText)
        {
            if (string.IsNullOrWhiteSpace(compressedText))
                return string.Empty;

            // Non-Base64 input throws FormatException, and a buffer shorter than four bytes makes
            // the Write count negative and throws.
            var gZipBuffer = Convert.FromBase64String(compressedText);
            using (var stream = new MemoryStream())
            {
                stream.Write(gZipBuffer, 4, gZipBuffer.Length - 4);
                stream.Position = 0;

                byte[] uncompressed;
                using (var input = new GZipStream(stream, CompressionMode.Decompress))
                {
                    using (var output = new MemoryStream())
                    {
                        input.CopyTo(output);
                        uncompressed = output.ToArray();
                    }
                }

                return Encoding.UTF8.GetString(uncompressed);
            }
        }

        public static T Decompress<T>(string compressedText)
        {
            return JsonConvert.DeserializeObject<T>(Decompress(compressedText));
        }

        public static bool IsCompressed(this string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return false;

            // Validity is tested by fully inflating and discarding the result, so any exception,
            // from bad Base64 to corrupt GZip data, reads as false.
            try
            {
                var gZipBuffer = Convert.FromBase64String(text);
                using (var stream = new MemoryStream())
                {
                    stream.Write(gZipBuffer, 4, gZipBuffer.Length - 4);
                    stream.Position = 0;

                    using (var input = new GZipStream(stream, CompressionMode.Decompress))
                    {
                        using (var output = new MemoryStream())
                        {
                            input.CopyTo(output);
                        }
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        public static string GetBOJson(string data)
        {
            return GetBOJson(data, Guid.Empty);
        }

        /// <summary>
        /// new Guid throws on a null or badly formed guid string.
        /// </summary>
        public static string GetBOJson(string data, string guid)
        {
            return JsonConvert.SerializeObject(new DataRootObject
            {
                Data = data,
                OriginalSyncGuid = new Guid(guid),
                Version = 2
            });
        }

        public static string GetBOJson(string data, Guid guid)
        {
            return JsonConvert.SerializeObject(new DataRootObject
            {
                Data = data,
                OriginalSyncGuid = guid,
                Version = 2
            });
        }
    }
}
