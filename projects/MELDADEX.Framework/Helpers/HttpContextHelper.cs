using System;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using ProtoBuf.Grpc;
using MELDADEX.Framework.Extensions;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Framework.Helpers
{
    public static class HttpContextHelper
    {
        #region Methods

        /// <summary>
        /// Update <param name="context">HttopContext</param> to set StatusCode by value of <param name="result"></param>
        /// </summary>
        /// <param name="context"></param>
        /// <param name="result">Serivce Result return from <code>OnService()</code></param>
        /// <returns></returns>
        public static async Task UpdateResponse(this HttpContext context,string result)
        {
            var value=Enum.TryParse<HttpStatusCode>(result,true,out var code) && Enum.IsDefined(typeof(HttpStatusCode), code);
            if (value) context.Response.StatusCode = (int)code;
            else await context.Response.WriteAsync(result);
        }

        /// <summary>
        /// Update <param name="context">HttopContext</param> to set StatusCode by value of <param name="result"></param>
        /// </summary>
        /// <param name="context"></param>
        /// <param name="result">Serivce Result return from <code>OnService()</code></param>
        /// <returns></returns>
        public static async Task UpdateResponse(this HttpContext context,IRMHServiceResult result)
        {
            context.Response.StatusCode =(int)result.StatusResult;
            await context.Response.WriteAsync(result.SerializeDTOParam());
        }

        /// <summary>
        /// Get Body content of <param name="context"></param>. This content usually
        /// is sent by POST ot PUT method
        /// </summary>
        /// <param name="context"></param>
        /// <returns>Body content</returns>
        public static async Task<string> GetBodyContent(this HttpContext context)
        {
            var body =string.Empty;
            context.Request.EnableBuffering();

            body = await new System.IO.StreamReader(context.Request.Body).ReadToEndAsync();

            // Rewind, so the core is not lost when it looks the body for the request
            context.Request.Body.Position = 0;

            if (!string.IsNullOrWhiteSpace(body) && body.Contains("\""))
            {
                body = body.TrimStart('"').TrimEnd('"').Trim();
            }

            return body;
        }

        /// <summary>
        /// Get ip address of sender from <param name="context"></param>
        /// </summary>
        /// <param name="context"></param>
        /// <returns>Ip address of sender</returns>
        public static string GetSourceIp(this HttpContext context)
        {
            var address = context.Connection.RemoteIpAddress;
            
            if (address == null || address.Equals(IPAddress.IPv6Loopback)) 
                return IPAddress.Loopback.ToString();
            return address.ToString();
        }

        /// <summary>
        /// Get sender's url from <param name="context"></param>
        /// </summary>
        /// <param name="context"></param>
        /// <returns>Url of sender</returns>
        public static string GetSourceUrl(this HttpContext context)
        {
            var connection = context.Connection;

            return connection.RemoteIpAddress==null?
                string.Empty:
                $"{(connection.RemoteIpAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork ? "ipv4:" : "ipv6:")}{connection.RemoteIpAddress?.ToString()}:{connection.RemotePort}";
        }

        public static string GetSourceUrl(this CallContext context)
        {
            return context.ServerCallContext.Peer;
        }

        public static Uri QualifyUri(string address)
        {
            var uri = new Uri(address);
            return new UriBuilder(uri)
            {
                Scheme = Uri.UriSchemeHttps,
                Port = uri.IsDefaultPort ? -1 : uri.Port
            }.Uri;
        }

        #endregion Methods
    }
}
