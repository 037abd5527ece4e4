/*
 * Serves the gateway's HTTP side and forwards inbound packages to the hub. OnConfigEndpoints maps
 * the /api routes to four handlers, which pick an API extension by name from ApiExtensions and
 * copy its status and text into the response; /Handshake and /ping are answered here directly.
 * ApiExtensions starts empty and is filled by LoadMef once the service context reaches Ready, so
 * API calls before that find no extension. OnReceived, OnHandshake and OnServiceMonitor extend the
 * service base, passing packages and handshakes to HubProxy and raising sync, handshake and
 * disconnect signals on FlashContext.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MELDADEX.Framework.Helpers;
using MELDADEX.Framework.Structural;
using MELDADEX.Framework.Structural.Models;
using MELDADEX.Communication.Flash.Models;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.Service.Components.FlashGateways;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Service.Components.Notification;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using System.Composition.Hosting;
using System.Composition;
using MELDADEX.Communication.Flash.Components.Services.Extensions;
using MELDADEX.Communication.Flash.Models.Utilities;
using MELDADEX.Communication.Flash.Components.Services.Models;

using IRMHService = MELDADEX.Framework.Structural.IRMHService;
using MELDADEX.Communication.Flash.Service.Components.Extensions;

namespace MELDADEX.Communication.Flash.Components
{
    public class MELDADEXFlashInputGateway : MELDADEXFlashGateway<MELDADEXFlashInputGatewayConfig, MELDADEXFlashInputGatewayInitArgument>
                                     , IRMHFlashInputGateway
    {
        /// <summary>
        /// Extension assemblies are looked up in an ApiExtensions folder beside the entry assembly;
        /// it is virtual so a subclass can point LoadMef elsewhere.
        /// </summary>
        public virtual string ApiExtensionFolder { get; } = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "ApiExtensions");
        /// <summary>
        /// Keys are upper-cased extension names, which makes route lookups case-insensitive. The
        /// map is replaced as a whole by LoadMef, never edited in place.
        /// </summary>
        public Dictionary<string, IRMHFlashApiExtension> ApiExtensions { get; private set; } = new Dictionary<string, IRMHFlashApiExtension>();
        /// <summary>
        /// Stays false until LoadMef finds the extension folder, so a missing folder is checked
        /// again on the next change to Ready.
        /// </summary>
        protected virtual bool MefLoaded { get; set; } = false;

        /// <summary>
        /// Upper-case key of the extension that handles the plain /api routes and the GET fallback
        /// for unknown extension names.
        /// </summary>
        private const string MainControllerName = "MAIN";

        #region Router Events
        /// <summary>
        /// Handles every GET route without the Extension prefix by passing the action name and the
        /// whole context to the MAIN extension, which reads any param segments itself.
        /// </summary>
        public async Task GetMainApi(HttpContext context)
        {
            var actionName = context.Request.RouteValues["actionName"]?.ToString();
            this.UpdateResponseHeader(context.Response);
            try
            {
                var response = new MELDADEXHttpResponse()
                {
                    HttpStatusCode = 200
                };

                // If no MAIN extension is loaded, the indexer throws KeyNotFoundException, and the
                // catch below answers 500.
                response = await this.ApiExtensions[MainControllerName].ExecuteGetAction(actionName, context);
                // When the extension returns null, nothing is set here, so the response keeps the
                // framework's default status and an empty body.
                if (response is null == false)
                {
                    context.Response.StatusCode = response.HttpStatusCode;
                    if (!string.IsNullOrWhiteSpace(response.Result))
                    {
                        await context.Response.WriteAsync(response.Result);
                    }
                }
            }
            catch (Exception ex)
            {
                // Response headers were already added before the try, so the 500 reply still
                // carries them.
                this.Logger.Error(ex);
                context.Response.StatusCode = 500;
                await context.Response.WriteAsync("Internal server error.");
            }
        }
        /// <summary>
        /// Handles GET under /api/Extension: it calls the named extension, falls back to MAIN, and
        /// answers 404 when neither exists.
        /// </summary>
        public async Task GetExtensionApi(HttpContext context)
        {
            // Upper-casing matches the keys LoadMef builds; for example a request to
            // /api/Extension/report/list looks up REPORT.
            var extensionName = context.Request.RouteValues["extensionName"]?.ToString().ToUpper();
            var actionName = context.Request.RouteValues["actionName"]?.ToString();
            this.UpdateResponseHeader(context.Response);
            try
            {
                var response = new MELDADEXHttpResponse()
                {
                    HttpStatusCode = 200
                };
                if (this.ApiExtensions.ContainsKey(extensionName))
                {
                    response = await this.ApiExtensions[extensionName].ExecuteGetAction(actionName, context);
                }
                else if (this.ApiExtensions.ContainsKey(MainControllerName))
                {
                    // The extension segment becomes the MAIN action. For example, a GET to
                    // /api/Extension/status/x with no STATUS extension runs MAIN's action STATUS,
                    // and the x segment is left as the action route value.
                    actionName = extensionName;
                    response = await this.ApiExtensions[MainControllerName].ExecuteGetAction(actionName, context);
                }
                else
                {
                    // The initial 200 object is only kept for this branch, where it becomes a
                    // bodyless 404.
                    response.HttpStatusCode = 404;
                }

                if (response is null == false)
                {
                    context.Response.StatusCode = response.HttpStatusCode;
                    if (!string.IsNullOrWhiteSpace(response.Result))
                    {
                        await context.Response.WriteAsync(response.Result);
                    }
                }
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);
                context.Response.StatusCode = 500;
                await context.Response.WriteAsync("Internal server error.");
            }
        }
        /// <summary>
        /// POST twin of GetMainApi; with no MAIN extension it also ends in the 500 branch.
        /// </summary>
        public async Task PostMainApi(HttpContext context)
        {
            var actionName = context.Request.RouteValues["actionName"]?.ToString();
            this.UpdateResponseHeader(context.Response);
            try
            {
                var response = new MELDADEXHttpResponse()
                {
                    HttpStatusCode = 200
                };

                response = await this.ApiExtensions[MainControllerName].ExecutePostAction(actionName, context);
                if (response is null == false)
                {
                    context.Response.StatusCode = response.HttpStatusCode;
                    if (!string.IsNullOrWhiteSpace(response.Result))
                    {
                        await context.Response.WriteAsync(response.Result);
                    }
                }
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);
                context.Response.StatusCode = 500;
                await context.Response.WriteAsync("Internal server error.");
            }
        }
        /// <summary>
        /// Unlike the GET version, an unknown extension name does not fall back to MAIN; it gets
        /// 404.
        /// </summary>
        public async Task PostExtensionApi(HttpContext context)
        {
            var extensionName = context.Request.RouteValues["extensionName"]?.ToString().ToUpper();
            var actionName = context.Request.RouteValues["actionName"]?.ToString();
            this.UpdateResponseHeader(context.Response);
            try
            {
                var response = new MELDADEXHttpResponse()
                {
                    HttpStatusCode = 200
                };
                if (this.ApiExtensions.ContainsKey(extensionName))
                {
                    response = await this.ApiExtensions[extensionName].ExecutePostAction(actionName, context);
                }
                else
                {
                    response.HttpStatusCode = 404;
                }

                if (response is null == false)
                {
                    context.Response.StatusCode = response.HttpStatusCode;
                    if (!string.IsNullOrWhiteSpace(response.Result))
                    {
                        await context.Response.WriteAsync(response.Result);
                    }
                }
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);
                context.Response.StatusCode = 500;
                await context.Response.WriteAsync("Internal server error.");
            }
        }
        #endregion Router Events
        #region MELDADEX Method
        protected virtual MELDADEXProxy<MELDADEXServiceConfig> GetProxy(Guid fromService)
        {
            return default;
        }
        #endregion Virtual
        #region Protected Method
        /// <summary>
        /// Runs the base receive first and returns its result unchanged when it is not Ok.
        /// Otherwise it forwards a package taken from the service's package queue, which can be a
        /// different package from the argument, since TryDequeue overwrites the parameter.
        /// </summary>
        protected override async Task<IRMHServiceResult> OnReceived(IRMHDataTransferObject package)
        {
            IRMHServiceResult result = await base.OnReceived(package);
            if (ServiceResults.IsOk(result) == false)
            {
                return result;
            }
            // The body returns on its first pass, so each call forwards at most one queued
            // package; an empty queue gives Ok.
            while (this.ServiceContext.PackageQueue.TryDequeue(out package))
            {
                // A package that came from another destination counts as proof that destination is
                // alive, so FlashContext gets a sync signal for it before the hub send.
                if (package.FromDestination != (int)this.CurrentDestination)
                {
                    this.FlashContext.GotSyncSignal(new Destination(package.FromDestination));
                }

                return await this.HubProxy.Send(package);
            }
            return (ServiceResults.Ok());
        }
        /// <summary>
        /// Lets the base react to the new state first, then loads the API extensions when the state
        /// is Ready.
        /// </summary>
        protected override void OnStateChanged()
        {
            base.OnStateChanged();
            switch (this.ServiceContext.State)
            {
                case MELDADEXFlashServiceState.Ready:
                    // Guards against reloading on every later Ready transition once the extension
                    // folder has been found.
                    if (this.MefLoaded == false)
                    {
                        this.LoadMef();
                    }
                    break;
            }
        }
        /// <summary>
        /// Registers all HTTP routes for this gateway: the MAIN and extension API families,
        /// /Handshake and /ping.
        /// </summary>
        protected override void OnConfigEndpoints(IEndpointRouteBuilder endpoints)
        {
            #region MAIN Route
            // Five templates per verb accept zero to four extra path segments after the action. A
            // path with more segments matches none of them.
            endpoints.MapGet("/api/{actionName}/{param1}/{param2}/{param3}/{param4}", this.GetMainApi);
            endpoints.MapGet("/api/{actionName}/{param1}/{param2}/{param3}", this.GetMainApi);
            endpoints.MapGet("/api/{actionName}/{param1}/{param2}", this.GetMainApi);
            endpoints.MapGet("/api/{actionName}/{param1}", this.GetMainApi);
            endpoints.MapGet("/api/{actionName}", this.GetMainApi);
            endpoints.MapPost("/api/{actionName}/{param1}/{param2}/{param3}/{param4}", this.PostMainApi);
            endpoints.MapPost("/api/{actionName}/{param1}/{param2}/{param3}", this.PostMainApi);
            endpoints.MapPost("/api/{actionName}/{param1}/{param2}", this.PostMainApi);
            endpoints.MapPost("/api/{actionName}/{param1}", this.PostMainApi);
            endpoints.MapPost("/api/{actionName}", this.PostMainApi);
            #endregion MAIN Route
            #region EXT Route
            // ASP.NET Core routing ranks the literal Extension segment above a parameter, so these
            // paths reach the extension handlers rather than the MAIN templates of the same
            // length.
            endpoints.MapGet("/api/Extension/{extensionName}/{actionName}/{param1}/{param2}/{param3}/{param4}", this.GetExtensionApi);
            endpoints.MapGet("/api/Extension/{extensionName}/{actionName}/{param1}/{param2}/{param3}", this.GetExtensionApi);
            endpoints.MapGet("/api/Extension/{extensionName}/{actionName}/{param1}/{param2}", this.GetExtensionApi);
            endpoints.MapGet("/api/Extension/{extensionName}/{actionName}/{param1}", this.GetExtensionApi);
            endpoints.MapGet("/api/Extension/{extensionName}/{actionName}", this.GetExtensionApi);
            endpoints.MapPost("/api/Extension/{extensionName}/{actionName}/{param1}/{param2}/{param3}/{param4}", this.PostExtensionApi);
            endpoints.MapPost("/api/Extension/{extensionName}/{actionName}/{param1}/{param2}/{param3}", this.PostExtensionApi);
            endpoints.MapPost("/api/Extension/{extensionName}/{actionName}/{param1}/{param2}", this.PostExtensionApi);
            endpoints.MapPost("/api/Extension/{extensionName}/{actionName}/{param1}", this.PostExtensionApi);
            endpoints.MapPost("/api/Extension/{extensionName}/{actionName}", this.PostExtensionApi);

            #endregion EXT Route
            // Handshake and Ping are private handlers defined further down.
            endpoints.MapPost("/Handshake", this.Handshake);
            endpoints.MapGet("/ping", this.Ping);
        }
        /// <summary>
        /// Picks one of three paths by destination. A handshake from this gateway's own destination
        /// goes to the base. One addressed to this destination from elsewhere is relayed to the hub
        /// with PureHandshake, but only once HubProxy itself has handshaked. Anything else is
        /// refused.
        /// </summary>
        protected override async Task<IRMHServiceResult> OnHandshake(IRMHHandshakeDataTransferObject package)
        {
            if (package.FromDestination == (int)this.CurrentDestination)
            {
                return await base.OnHandshake(package);
            }
            else if (package.Destination == (int)this.CurrentDestination && this.HubProxy.IsHandshaked)
            {
                // FlashContext records the remote handshake only when the hub accepted it, and the
                // hub's result is returned as is.
                var pureHandshakeResult = await this.HubProxy.PureHandshake(package);
                if (ServiceResults.IsOk(pureHandshakeResult))
                {
                    this.FlashContext.GotHandshakeSignal(package);
                }
                return pureHandshakeResult;
            }

            // Covers both a handshake for another destination and a hub that has not handshaked
            // yet.
            return ServiceResults.InternalServerError("Service is not ready.");
        }
        /// <summary>
        /// On each monitor pass, every oversea hub whose last handshake is at least
        /// OverseaHandshakeRetryInterval seconds old is marked disconnected.
        /// </summary>
        protected override void OnServiceMonitor()
        {
            base.OnServiceMonitor();
            foreach (MELDADEXFlashOverseaHubStatus overseaHubStatus in this.FlashContext.OverseaHubStatuses.Values)
            {
                // A hub with no handshake yet uses DateTime.MinValue, so it always counts as
                // stale. For example, with an interval of 30, a handshake 45 seconds ago gives 45
                // >= 30 and raises a disconnect, and this repeats on every pass until a new
                // handshake arrives.
                if ((DateTime.Now - (overseaHubStatus.LastHandshake ?? DateTime.MinValue)).TotalSeconds >= ((MELDADEXFlashServiceConfig)this.Configuration).RuntimeConfig.OverseaHandshakeRetryInterval)
                {
                    this.FlashContext.GotDisconnectedSignal(new Destination(overseaHubStatus.Destination));
                }
            }
        }
        #endregion Protected Method
        #region Private Method
        /// <summary>
        /// Stamps the destination, service name and service ID on a response. It runs before any
        /// body is written, because headers cannot change once the response has started.
        /// </summary>
        private void UpdateResponseHeader(HttpResponse response)
        {
            response.Headers.Add("Source", ((MELDADEXFlashServiceConfig)this.Configuration).CurrentDestination.ToString());
            response.Headers.Add("SourceServices", this.ServiceName);
            response.Headers.Add("SourceServicesID", this.ServiceID.ToString());
        }
        /// <summary>
        /// Finds IRMHFlashApiExtension exports in the extension folder with System.Composition,
        /// keys them by upper-cased name and initializes each with this service's logger, hub
        /// proxy, config and flash context. Any failure is logged and not rethrown.
        /// </summary>
        private void LoadMef()
        {
            this.Logger.Info("Start loading WebAPI extension");
            try
            {
                // A missing folder leaves MefLoaded false and ApiExtensions untouched.
                if (Directory.Exists(this.ApiExtensionFolder) == false) { return; };
                // This is set before loading, so a load that throws is not retried on later Ready
                // transitions.
                this.MefLoaded = true;
                RecursiveDirectoryCatalog aggregateCatalog = new RecursiveDirectoryCatalog(this.ApiExtensionFolder);

                using (var container = new ContainerConfiguration().WithAssemblies(aggregateCatalog.Assemblies).CreateContainer())
                {
                    var enterprises = container.GetExports<IRMHFlashApiExtension>();
                    // Two exports whose names differ only in case make ToDictionary throw;
                    // ApiExtensions then keeps its previous content.
                    this.ApiExtensions = enterprises.ToDictionary(o => o.Name.ToUpper());

                }
                // The composition container is already disposed here, and the extension instances
                // stay referenced by the map. If one Initialize throws, the ones after it stay in
                // the map uninitialized.
                foreach (IRMHFlashApiExtension ext in this.ApiExtensions.Values)
                {
                    this.Logger.Info($"Loading {ext.Name} WebAPI extension");
                    ext.Initialize(new MELDADEXFlashExtensionInitArgument()
                    {
                        Logger = this.Logger,
                        HubProxy = this.HubProxy,
                        Config = (MELDADEXFlashServiceConfig)this.Configuration,
                        FlashContext = this.FlashContext
                    });
                    this.Logger.Info($"Load {ext.Name} WebAPI extension successfull.");
                }
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);
            }
        }
        #endregion Private Method
        #region HTTP Events
        /// <summary>
        /// Reads the handshake DTO from the body and replaces its FromServiceUrl with an https
        /// address on the caller's IP as seen by this gateway. It then runs OnHandshake and writes
        /// the result as the response.
        /// </summary>
        private async Task Handshake(HttpContext context)
        {
            var body = await context.GetBodyContent();
            var package = this.OnDeserializeHandshakeDTO(body);
            Uri uri = new(package.FromServiceUrl);
            // A default port maps to -1, which drops the port from the built URL, so the rewritten
            // address uses the https default rather than the old scheme's.
            var port = uri.IsDefaultPort ? -1 : uri.Port;
            UriBuilder uriDirectToThisService = new(uri)
            {
                Scheme = Uri.UriSchemeHttps,
                Host = context.GetSourceIp()
                , Port = port
            };
            package.FromServiceUrl = uriDirectToThisService.Uri.ToString();
            var result = await this.OnHandshake(package);
            if (ServiceResults.IsOk(result))
            {
                // A successful handshake reports the rewritten URL back to the caller in
                // StatusMessage.
                result.StatusMessage = package.FromServiceUrl;
            }
            await context.UpdateResponse(result);
        }
        /// <summary>
        /// Liveness probe: always 200 with body 1 plus the source headers, whatever the service
        /// state.
        /// </summary>
        private async Task Ping(HttpContext context)
        {
            context.Response.StatusCode = 200;
            this.UpdateResponseHeader(context.Response);
            await context.Response.WriteAsync("1");
        }
        #endregion HTTP Events
    }
}
