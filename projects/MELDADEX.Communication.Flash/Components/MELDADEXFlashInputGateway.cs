/*
 * Serves the gateway's HTTP side and forwards inbound packages to the hub, adding store-key
 * checks. OnInitialize loads a map from store ID to store key out of the main database. Handshake
 * refuses calls whose token fails TokenAuthHelper's check against that map, and /validateStoreKey
 * compares a posted key with it. The /api routes go to API extensions in ApiExtensions, which
 * LoadMef fills once the service context first reaches Ready; until then the map is empty.
 * OnReceived, OnHandshake and OnServiceMonitor pass packages and handshakes to HubProxy and raise
 * sync, handshake and disconnect signals on FlashContext.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Communication.Flash.Components.Services.Extensions;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Communication.Flash.Helpers;
using MELDADEX.Communication.Flash.Models.Utilities;
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Helpers;
using MELDADEX.Framework.Structural;
using MELDADEX.Framework.Structural.Models;
using System;
using System.Collections.Generic;
using System.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;

namespace MELDADEX.Communication.Flash.Components
{
    public class MELDADEXFlashInputGateway : MELDADEXFlashGateway<MELDADEXFlashInputGatewayConfig, MELDADEXFlashInputGatewayInitArgument>, IRMHFlashInputGateway
    {
        /// <summary>
        /// Stays false until LoadMef finds the extension folder, so later Ready transitions keep
        /// trying while the folder is absent.
        /// </summary>
        protected virtual bool MefLoaded { get; set; }

        /// <summary>
        /// LoadMef reads extensions from an ApiExtensions folder next to the entry assembly; a
        /// subclass may override the path.
        /// </summary>
        public virtual string ApiExtensionFolder { get; } = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "ApiExtensions");
        /// <summary>
        /// Keys are upper-cased extension names; LoadMef swaps in a whole new map rather than
        /// adding to this one.
        /// </summary>
        public Dictionary<string, IRMHFlashApiExtension> ApiExtensions { get; private set; } = new Dictionary<string, IRMHFlashApiExtension>();
        /// <summary>
        /// Store ID to store key, used by the token check in Handshake and by ValidateStoreKey.
        /// This class assigns it only in OnInitialize, so it is null until then.
        /// </summary>
        public Dictionary<int, string> StoreKeysDic { get; private set; }
        private const string MainControllerName = "MAIN";

        /// <summary>
        /// Runs the base initialization first so Configuration is set before its main database
        /// connection string is read.
        /// </summary>
        protected override void OnInitialize(MELDADEXFlashInputGatewayInitArgument argument)
        {
            base.OnInitialize(argument);
            StoreKeysDic = TokenAuthHelper.GetStoreKeyDictionary(Configuration.MainDatabaseConnectionString);    
        }

        #region [API methods]
        /// <summary>
        /// Sends every GET without the Extension prefix to the MAIN extension, with the action name
        /// and full context. A missing MAIN entry throws in the indexer and ends in the 500 branch.
        /// </summary>
        public async Task GetMainApi(HttpContext context)
        {
            var actionName = context.Request.RouteValues["actionName"]?.ToString();
            UpdateResponseHeader(context.Response);
            try
            {
                var result = new MELDADEXHttpResponse { HttpStatusCode = 200 };
                result = await ApiExtensions[MainControllerName].ExecuteGetAction(actionName, context);
                // A null result writes nothing, leaving the framework's default status and an
                // empty body.
                if (result != null)
                {
                    context.Response.StatusCode = result.HttpStatusCode;
                    if (!string.IsNullOrWhiteSpace(result.Result))
                    {
                        await context.Response.WriteAsync(result.Result);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                // The 500 body here is the full exception text, including stack trace, after the
                // source headers set above.
                await context.Response.WriteAsync(ex.ToString());
            }
        }

        /// <summary>
        /// Handles GET under /api/Extension: it tries the named extension, then MAIN with the
        /// extension segment as the action, and answers 404 when neither is loaded.
        /// </summary>
        public async Task GetExtensionApi(HttpContext context)
        {
            // Upper-casing matches the map's keys, so /api/Extension/Report/... and
            // /api/Extension/REPORT/... reach the same extension.
            var extensionName = context.Request.RouteValues["extensionName"]?.ToString()?.ToUpper();
            var actionName = context.Request.RouteValues["actionName"]?.ToString();
            UpdateResponseHeader(context.Response);
            try
            {
                var result = new MELDADEXHttpResponse { HttpStatusCode = 200 };
                if (ApiExtensions.ContainsKey(extensionName))
                {
                    result = await ApiExtensions[extensionName].ExecuteGetAction(actionName, context);
                }
                else if (ApiExtensions.ContainsKey(MainControllerName))
                {
                    // Example: with no STATUS extension, a GET to /api/Extension/status/x runs
                    // MAIN's action STATUS.
                    actionName = extensionName;
                    result = await ApiExtensions[MainControllerName].ExecuteGetAction(actionName, context);
                }
                else
                {
                    // Only this branch keeps the initial object, turning it into a bodyless 404.
                    result.HttpStatusCode = (int)HttpStatusCode.NotFound;
                }
                if (result != null)
                {
                    context.Response.StatusCode = result.HttpStatusCode;
                    if (!string.IsNullOrWhiteSpace(result.Result))
                    {
                        await context.Response.WriteAsync(result.Result);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                await context.Response.WriteAsync(ex.ToString());
            }
        }

        /// <summary>
        /// POST counterpart of GetMainApi, with the same MAIN lookup and the same error handling.
        /// </summary>
        public async Task PostMainApi(HttpContext context)
        {
            var actionName = context.Request.RouteValues["actionName"]?.ToString();
            UpdateResponseHeader(context.Response);
            try
            {
                var result = new MELDADEXHttpResponse { HttpStatusCode = 200 };
                result = await ApiExtensions[MainControllerName].ExecutePostAction(actionName, context);
                if (result != null)
                {
                    context.Response.StatusCode = result.HttpStatusCode;
                    if (!string.IsNullOrWhiteSpace(result.Result))
                    {
                        await context.Response.WriteAsync(result.Result);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                await context.Response.WriteAsync(ex.ToString());
            }
        }

        /// <summary>
        /// POST under /api/Extension: only the named extension is tried, and there is no fallback
        /// to MAIN, so an unknown name gives 404.
        /// </summary>
        public async Task PostExtensionApi(HttpContext context)
        {

            var extensionName = context.Request.RouteValues["extensionName"]?.ToString()?.ToUpper();
            var actionName = context.Request.RouteValues["actionName"]?.ToString();
            UpdateResponseHeader(context.Response);
            try
            {
                var result = new MELDADEXHttpResponse { HttpStatusCode = 200 };
                if (ApiExtensions.ContainsKey(extensionName))
                {
                    result = await ApiExtensions[extensionName].ExecutePostAction(actionName, context);
                }
                else
                {
                    result.HttpStatusCode = (int)HttpStatusCode.NotFound;
                }
                if (result != null)
                {
                    context.Response.StatusCode = result.HttpStatusCode;
                    if (!string.IsNullOrWhiteSpace(result.Result))
                    {
                        await context.Response.WriteAsync(result.Result);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                await context.Response.WriteAsync(ex.ToString());
            }
        }

        protected virtual MELDADEXProxy<MELDADEXServiceConfig> GetProxy(Guid fromService)
        {
            return null;
        }

        /// <summary>
        /// Returns the base result when it is not Ok. Otherwise it takes one package from the
        /// service's package queue, which overwrites the parameter, and sends it through HubProxy;
        /// an empty queue yields Ok.
        /// </summary>
        protected async override Task<IRMHServiceResult> OnReceived(IRMHDataTransferObject package)
        {
            var result = await base.OnReceived(package);
            if (!ServiceResults.IsOk(result))
            {
                return result;
            }
            if (ServiceContext.PackageQueue.TryDequeue(out package))
            {
                // A package from another destination shows that destination is alive, so a sync
                // signal is raised before forwarding.
                if (package.FromDestination != (int)CurrentDestination)
                {
                    FlashContext.GotSyncSignal(new Core.Models.Destination(package.FromDestination));
                }
                return await HubProxy.Send(package);
            }
            return ServiceResults.Ok();
        }

        /// <summary>
        /// The base handles the state change first; extensions are loaded the first time Ready is
        /// seen with no folder loaded yet.
        /// </summary>
        protected override void OnStateChanged()
        {
            base.OnStateChanged();
            if (ServiceContext.State == MELDADEXFlashServiceState.Ready && !MefLoaded)
            {
                LoadMef();
            }
        }
         
        /// <summary>
        /// Maps the MAIN and extension API families, each for zero to four extra segments, plus
        /// /Handshake, /ping and /validateStoreKey. The literal Extension segment outranks the
        /// action parameter, so extension paths do not hit the MAIN templates.
        /// </summary>
        protected override void OnConfigEndpoints(IEndpointRouteBuilder endpoints)
        {
            endpoints.MapGet("/api/{actionName}/{param1}/{param2}/{param3}/{param4}", GetMainApi);
            endpoints.MapGet("/api/{actionName}/{param1}/{param2}/{param3}", GetMainApi);
            endpoints.MapGet("/api/{actionName}/{param1}/{param2}", GetMainApi);
            endpoints.MapGet("/api/{actionName}/{param1}", GetMainApi);
            endpoints.MapGet("/api/{actionName}", GetMainApi);

            endpoints.MapPost("/api/{actionName}/{param1}/{param2}/{param3}/{param4}", PostMainApi);
            endpoints.MapPost("/api/{actionName}/{param1}/{param2}/{param3}", PostMainApi);
            endpoints.MapPost("/api/{actionName}/{param1}/{param2}", PostMainApi);
            endpoints.MapPost("/api/{actionName}/{param1}", PostMainApi);
            endpoints.MapPost("/api/{actionName}", PostMainApi);

            endpoints.MapGet("/api/Extension/{extensionName}/{actionName}/{param1}/{param2}/{param3}/{param4}", GetExtensionApi);
            endpoints.MapGet("/api/Extension/{extensionName}/{actionName}/{param1}/{param2}/{param3}", GetExtensionApi);
            endpoints.MapGet("/api/Extension/{extensionName}/{actionName}/{param1}/{param2}", GetExtensionApi);
            endpoints.MapGet("/api/Extension/{extensionName}/{actionName}/{param1}", GetExtensionApi);
            endpoints.MapGet("/api/Extension/{extensionName}/{actionName}", GetExtensionApi);

            endpoints.MapPost("/api/Extension/{extensionName}/{actionName}/{param1}/{param2}/{param3}/{param4}", PostExtensionApi);
            endpoints.MapPost("/api/Extension/{extensionName}/{actionName}/{param1}/{param2}/{param3}", PostExtensionApi);
            endpoints.MapPost("/api/Extension/{extensionName}/{actionName}/{param1}/{param2}", PostExtensionApi);
            endpoints.MapPost("/api/Extension/{extensionName}/{actionName}/{param1}", PostExtensionApi);
            endpoints.MapPost("/api/Extension/{extensionName}/{actionName}", PostExtensionApi);

            endpoints.MapPost("/Handshake", Handshake);
            endpoints.MapGet("/ping", Ping);

            // This endpoint has no token check of its own; it only compares a posted key against
            // StoreKeysDic.
            endpoints.MapPost("/validateStoreKey", ValidateStoreKey);
        }

        /// <summary>
        /// A handshake from this gateway's own destination goes to the base. One addressed here
        /// from elsewhere is relayed with HubProxy.PureHandshake once the hub link has handshaked,
        /// and is recorded in FlashContext only on success. All other cases get a 500 result.
        /// </summary>
        protected override async Task<IRMHServiceResult> OnHandshake(IRMHHandshakeDataTransferObject package)
        {
            if (package.FromDestination == (int)CurrentDestination)
            {
                return await base.OnHandshake(package);
            }
            if (package.Destination == (int)CurrentDestination && HubProxy.IsHandshaked)
            {
                var result = await HubProxy.PureHandshake(package);
                if (ServiceResults.IsOk(result))
                {
                    FlashContext.GotHandshakeSignal(package);
                }
                return result;
            }
            return ServiceResults.InternalServerError("Service is not ready.");
        }
        #endregion


        /// <summary>
        /// Marks every oversea hub whose last handshake is at least OverseaHandshakeRetryInterval
        /// seconds old as disconnected, on each monitor pass.
        /// </summary>
        protected override void OnServiceMonitor()
        {
            base.OnServiceMonitor();
            foreach (var overseaStatus in FlashContext.OverseaHubStatuses.Values)
            {
                // A hub never handshaked counts from DateTime.MinValue and is always stale. With
                // an interval of 30 and a handshake 10 seconds ago, 10 < 30 and nothing is raised.
                var interval = DateTime.Now.Subtract(overseaStatus.LastHandshake ?? DateTime.MinValue).TotalSeconds;
                if (interval >= Configuration.RuntimeConfig.OverseaHandshakeRetryInterval)
                {
                    FlashContext.GotDisconnectedSignal(new Core.Models.Destination(overseaStatus.Destination));
                }
            }
        }

        /// <summary>
        /// Called before any write in each handler, since headers cannot be added after the
        /// response body starts.
        /// </summary>
        private void UpdateResponseHeader(HttpResponse response)
        {
            response.Headers.Add("Source", Configuration.CurrentDestination.ToString());
            response.Headers.Add("SourceServices", ServiceName);
            response.Headers.Add("SourceServicesID", ServiceID.ToString());
        }
        /// <summary>
        /// Builds a System.Composition container over the assemblies found in the extension folder,
        /// keys the IRMHFlashApiExtension exports by upper-cased name, then initializes each with
        /// the hub proxy, config, logger and flash context. Errors are logged and swallowed.
        /// </summary>
        private void LoadMef()
        {
            Logger.Info("Start loading WebAPI extension");
            try
            {
                string extensionFolder = ApiExtensionFolder;
                if (!Directory.Exists(extensionFolder))
                {
                    return;
                }
                // Set before composition, so a failed load is not retried on later Ready
                // transitions.
                MefLoaded = true;
                var catalog = new RecursiveDirectoryCatalog(extensionFolder);

                using (var container = new ContainerConfiguration().WithAssemblies(catalog.Assemblies).CreateContainer())
                {
                    var dlls = container.GetExports<IRMHFlashApiExtension>();
                    // Export names that collide after upper-casing make ToDictionary throw, and
                    // the previous map is kept.
                    ApiExtensions = dlls.ToDictionary(o => o.Name.ToUpper());
                }
                // The container is disposed by now; if one extension's Initialize throws, the rest
                // stay in the map uninitialized.
                foreach (var extension in ApiExtensions.Values)
                {
                    Logger.Info($"Loading {extension.Name} WebAPI extension");
                    extension.Initialize(new MELDADEXFlashExtensionInitArgument()
                    {
                        HubProxy = HubProxy,
                        Config = Configuration,
                        Logger = Logger,
                        FlashContext = FlashContext
                    });
                    Logger.Info($"Load {extension.Name} WebAPI extension successfull.");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Checks the access token against StoreKeysDic first and returns 401 without reading the
        /// body when it fails. Otherwise it rewrites the DTO's FromServiceUrl to https on the
        /// caller's IP, runs OnHandshake, and writes the result.
        /// </summary>
        private async Task Handshake(HttpContext context)
        {
            if (!TokenAuthHelper.VerifyAccessToken(context, StoreKeysDic))
            {
                context.Response.StatusCode = 401; // Unauthorized
                await context.Response.WriteAsync("Unauthorized: Token is missing or invalid.");
                return;
            }

            string dtoString = await HttpContextHelper.GetBodyContent(context);
            IRMHHandshakeDataTransferObject dto = OnDeserializeHandshakeDTO(dtoString);

            var sourceServiceUri = new Uri(dto.FromServiceUrl);
            var sourceIp = HttpContextHelper.GetSourceIp(context);
            var patchedServiceUri = new UriBuilder(sourceServiceUri)
            {
                Scheme = Uri.UriSchemeHttps,
                Host = sourceIp,
                Port = sourceServiceUri.IsDefaultPort ? -1 : sourceServiceUri.Port,
            }.Uri;
            dto.FromServiceUrl = patchedServiceUri.ToString();

            var result = await OnHandshake(dto);
            if (ServiceResults.IsOk(result))
            {
                // On success the caller gets back the address this gateway recorded for it.
                result.StatusMessage = dto.FromServiceUrl;
            }

            await HttpContextHelper.UpdateResponse(context, result);
        }

        /// <summary>
        /// Liveness probe returning 200 with body 1 and the source headers, with no token check.
        /// </summary>
        private async Task Ping(HttpContext context)
        {
            context.Response.StatusCode = (int)HttpStatusCode.OK;
            UpdateResponseHeader(context.Response);
            await context.Response.WriteAsync("1");
        }


        /// <summary>
        /// Answers 400 for an unparsable body, an unknown StoreID or a missing StoreKey; otherwise
        /// it answers 200 when the posted key equals the stored one by ordinal comparison and 401
        /// when it does not.
        /// </summary>
        private async Task ValidateStoreKey(HttpContext context)
        {
            string requestContent = await HttpContextHelper.GetBodyContent(context);
            JObject parsedbody;
            int storeid;
            try
            {
                parsedbody = JObject.Parse(requestContent);
                // A missing StoreID makes the int conversion throw ArgumentException, and a value
                // such as "abc" throws FormatException; the filter below turns both into 400.
                // Exceptions of any other type escape the handler.
                storeid = (int)parsedbody["StoreID"];
            }
            catch (Exception ex) when (ex is JsonException || ex is ArgumentException || ex is FormatException || ex is OverflowException)
            {
                context.Response.StatusCode = 400; // Bad Request
                UpdateResponseHeader(context.Response);
                await context.Response.WriteAsync("The request body is not valid");
                return;
            }
            // Only IDs present in the map loaded at initialization are accepted.
            if (!StoreKeysDic.ContainsKey(storeid))
            {
                context.Response.StatusCode = 400; // Bad Request
                UpdateResponseHeader(context.Response);
                await context.Response.WriteAsync($"The StoreID is not defined in CentralDB");
                return;
            }
            string storeKeyPosted = parsedbody["StoreKey"]?.ToString();
            // Only an absent StoreKey property yields null here.
            if (storeKeyPosted == null)
            {
                context.Response.StatusCode = 400; // Bad Request
                UpdateResponseHeader(context.Response);
                await context.Response.WriteAsync("The StoreKey is missing");
                return;
            }
            string storeKeyInDb = StoreKeysDic[storeid];
            bool match = storeKeyPosted == storeKeyInDb;
            context.Response.StatusCode = match ? 200 : 401;
            UpdateResponseHeader(context.Response);
            await context.Response.WriteAsync(match ? "This is a valid Store Key" : "Unauthorized: Token is missing or invalid.");
        }
    }
}
