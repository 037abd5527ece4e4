/*
 * Static helpers for calling HTTP endpoints. Posts send their payload as a quoted JSON string
 * body, and QueryApi<T> expects a response in DataStringHelper.Compress format, which it inflates
 * before deserializing. Every method builds its own HttpClient and disposes it when the call ends,
 * so calls share no connection state. PostApi and QueryApi throw HttpRequestException on a
 * non-success status, while PostResponseApi and QueryResponseApi leave the status for the caller
 * to check.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using MELDADEX.Framework.Helpers;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Communication.Core.Helpers
{
    public static class ApiConsumerHelper
    {
        public static async Task<IRMHServiceResult> PostApiAndReturnResult_WithNonCompressContent(string api, string jsonData)
        {
            // The payload is wrapped in double quotes with no escaping, so the body is a JSON
            // string only when the payload has no quote or backslash characters; Base64 output
            // from Compress has neither.
            var content = "\"" + jsonData + "\"";
            var httpClientHandler = new System.Net.Http.HttpClientHandler();
            using (var client = new System.Net.Http.HttpClient(httpClientHandler))
            {
                client.DefaultRequestHeaders.TryAddWithoutValidation("content-type", "application/json");
                var response = await client.PostAsync(Uri.EscapeUriString(api), new StringContent(content, Encoding.UTF8, "application/json"));
                return await ServiceResults.CreateNewAsync(response);
            }
        }

        public static async Task<IRMHServiceResult> PostApiAndReturnResult_WithNonCompressContent(string api, string jsonData, int? storeId, string storeKey)
        {
            var content = "\"" + jsonData + "\"";
            var httpClientHandler = new System.Net.Http.HttpClientHandler();
            using (var client = new System.Net.Http.HttpClient(httpClientHandler))
            {
                client.DefaultRequestHeaders.TryAddWithoutValidation("content-type", "application/json");
                // Each auth header is sent only when its value is present: AuthStoreID for a
                // non-null storeId, and AuthStoreKey, prefixed with "Bearer ", for a non-empty
                // storeKey.
                if (storeId != null)
                    client.DefaultRequestHeaders.TryAddWithoutValidation("AuthStoreID", storeId.Value.ToString());
                if (!string.IsNullOrEmpty(storeKey))
                    client.DefaultRequestHeaders.TryAddWithoutValidation("AuthStoreKey", "Bearer " + storeKey);

                var response = await client.PostAsync(Uri.EscapeUriString(api), new StringContent(content, Encoding.UTF8, "application/json"));
                return await ServiceResults.CreateNewAsync(response);
            }
        }

        public static async Task<IRMHServiceResult> PostApiAndReturnResult_WithCompressContent(string api, string compressedJsonData)
        {
            // The argument is compressed here, so callers pass plain JSON, and the quoted Base64
            // result goes out through the first overload.
            compressedJsonData = DataStringHelper.Compress(compressedJsonData);
            return await PostApiAndReturnResult_WithNonCompressContent(api, compressedJsonData);
        }

        public static async Task PostApi(string api, string compressJsonData)
        {
            var content = "\"" + compressJsonData + "\"";
            var httpClientHandler = new System.Net.Http.HttpClientHandler();
            using (var client = new System.Net.Http.HttpClient(httpClientHandler))
            {
                client.DefaultRequestHeaders.TryAddWithoutValidation("content-type", "application/json");

                var response = await client.PostAsync(Uri.EscapeUriString(api), new StringContent(content, Encoding.UTF8, "application/json"));
                // A non-success status throws HttpRequestException; on success the body is read
                // and discarded.
                response.EnsureSuccessStatusCode();
                await response.Content.ReadAsStringAsync();
            }
        }

        public static async Task<string> QueryApi(string api)
        {
            var httpClientHandler = new System.Net.Http.HttpClientHandler();
            using (var client = new System.Net.Http.HttpClient(httpClientHandler))
            {
                return await client.GetStringAsync(Uri.EscapeUriString(api));
            }
        }

        public static async Task<T> QueryApi<T>(string api) where T : class
        {
            var receivedJson = await QueryApi(api);
            // A blank response yields null without decompressing.
            if (!string.IsNullOrWhiteSpace(receivedJson))
            {
                // Decompression runs outside the try, so a non-blank response not in Compress
                // format throws; only JSON deserialization failures become null.
                var decompressJson = DataStringHelper.Decompress(receivedJson);
                try
                {
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(decompressJson);
                }
                catch
                {
                    return null;
                }
            }

            return null;
        }

        public static async Task<System.Net.Http.HttpResponseMessage> QueryResponseApi(string api)
        {
            var httpClientHandler = new System.Net.Http.HttpClientHandler();
            using (var client = new System.Net.Http.HttpClient(httpClientHandler))
            {
                // GetAsync buffers the body by default, so the returned response stays readable
                // after the client is disposed.
                return await client.GetAsync(Uri.EscapeUriString(api));
            }
        }

        public static async Task<System.Net.Http.HttpResponseMessage> PostResponseApi(string api, string compressJsonData)
        {
            var content = "\"" + compressJsonData + "\"";
            var httpClientHandler = new System.Net.Http.HttpClientHandler();
            using (var client = new System.Net.Http.HttpClient(httpClientHandler))
            {
                client.DefaultRequestHeaders.TryAddWithoutValidation("content-type", "application/json");
                // The response is returned whatever its status.
                return await client.PostAsync(Uri.EscapeUriString(api), new StringContent(content, Encoding.UTF8, "application/json"));
            }
        }

        public static async Task<bool> TestServerHealth(string url)
        {
            var uri = new Uri(url);
            var baseUrl = uri.GetLeftPart(UriPartial.Authority);
            var httpClientHandler = new System.Net.Http.HttpClientHandler();
            using (var client = new System.Net.Http.HttpClient(httpClientHandler))
            {
                try
                {
                    var response = await client.GetStringAsync(Uri.EscapeUriString(baseUrl + "/api/ping"));
                    // An empty successful body counts as unhealthy. Only HttpRequestException,
                    // which covers non-success statuses, maps to false, so timeouts propagate.
                    return response != string.Empty;
                }
                catch (HttpRequestException)
                {
                    return false;
                }
            }
        }
    }
}
