/*
 * Serves the store's input gateway endpoints from a local web app and checks the dashboard API
 * extension's answers. DashboardHost is an xUnit class fixture shared by the class's tests. It
 * builds a StoreHost, puts the stubs/ServiceControl/path folder first on PATH, installs each of
 * the store's services with ServiceHelper and maps the gateway's endpoints. DisposeAsync deletes
 * those services again. Get fails the test on a non-success status, with the body as the message,
 * and otherwise decompresses and deserializes the body.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using MELDADEX.Central.Communication.Models;
using MELDADEX.Communication.Core.Helpers;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Core.Models.Field;
using MELDADEX.Communication.Core.Models.Jobs;
using MELDADEX.Framework.Helpers;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Xunit;

namespace MELDADEX.Tests.Extensions
{
    // The store's input gateway, with the API extensions it composes from ApiExtensions/, serving its endpoints on a local
    // port; the store's services installed in the service-manager stand-in, as the hub installs them.
    public sealed class DashboardHost : IAsyncLifetime
    {
        private WebApplication app;

        public StoreHost Store { get; private set; }
        public HttpClient Client { get; private set; }

        public async Task InitializeAsync()
        {
            Store = new StoreHost();
            var sc = Path.Combine(StoreHost.Root, "stubs", "ServiceControl", "path");
            // Prepending puts any program in the stubs folder ahead of a same-named one elsewhere
            // on PATH.
            Environment.SetEnvironmentVariable("PATH", sc + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            // MELDADEX_SERVICES_DIR is set to a temp folder only when it is unset.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("MELDADEX_SERVICES_DIR")))
            {
                Environment.SetEnvironmentVariable("MELDADEX_SERVICES_DIR", Path.Combine(Path.GetTempPath(), "meldadex-services"));
            }
            foreach (var service in StoreHost.Services(Store.Config))
            {
                // Each configured service is installed from the store's build output folder.
                ServiceHelper.InstallService(service.ServiceName, Path.Combine(StoreHost.StoreOutput, "MELDADEX.Central.Communication.Store"), false, string.Empty);
            }

            var gateway = Store.InputGateway();
            var builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            // Port 0 picks a free port; the client's base address is read back from app.Urls after
            // start.
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            app = builder.Build();
            app.UseRouting();
            app.UseEndpoints(gateway.ConfigEndpoints);
            await app.StartAsync();
            Client = new HttpClient { BaseAddress = new Uri(app.Urls.First()) };
        }

        public async Task DisposeAsync()
        {
            Client.Dispose();
            await app.StopAsync();
            // Services are deleted under the names they were installed with, before the store is
            // disposed.
            foreach (var service in StoreHost.Services(Store.Config))
            {
                ServiceHelper.DeleteService(service.ServiceName);
            }
            Store.Dispose();
        }

        public async Task<T> Get<T>(string path)
        {
            var response = await Client.GetAsync(path);
            var body = await response.Content.ReadAsStringAsync();
            Assert.True(response.IsSuccessStatusCode, body);
            // Bodies arrive compressed, so they are decompressed before being deserialized into T.
            return JsonConvert.DeserializeObject<T>(DataStringHelper.Decompress(body));
        }
    }

    [Collection("StoreExtensions")]
    public class DashboardExtensionTests : IClassFixture<DashboardHost>
    {
        private readonly DashboardHost host;

        public DashboardExtensionTests(DashboardHost host)
        {
            this.host = host;
        }

        /// <summary>
        /// Sorted names of the store's configured services, which each status list is compared
        /// against.
        /// </summary>
        private List<string> ServiceNames => StoreHost.Services(host.Store.Config).Select(o => o.ServiceName).OrderBy(o => o).ToList();

        [Fact]
        public async Task Dashboard_answers_the_service_statuses_and_the_pending_and_failed_jobs_per_destination()
        {
            var item = new BusinessObject
            {
                Name = "Item",
                Jobs = new JobCollection { new Job { Name = "Item", Table = "Item", Fields = new FieldCollection { new Field { Name = "SyncGuid", Value = Guid.NewGuid().ToString(), IsSyncKey = true } } } }
            };
            await host.Store.Custom.HubProxy.AddJobToHolder(item, Guid.NewGuid(), Destination.Central);
            // One job is queued for Central and the queue is processed once before the dashboard
            // is asked.
            host.Store.StoreHub.ProcessQueue();

            var dashboard = await host.Get<MELDEZODashboardDataPackage>("/api/extension/dashboard/dashboard");

            Assert.Equal(ServiceNames, dashboard.SubServiceStatuses.Select(o => o.ServiceName).OrderBy(o => o));
            Assert.Equal(new[] { (int)Destination.Central }, dashboard.OverseaHubStatuses.Select(o => o.Destination));
            // Pending counts are expected for exactly two keys: one job under 0 and none under the
            // store's own id.
            Assert.Equal(new[] { (0, 1), (StoreHost.StoreID, 0) }, dashboard.PendingJobsCount.Select(o => ((int)o.Key, o.Value)).OrderBy(o => o));
            Assert.All(dashboard.FailedJobsCount, o => Assert.Equal(0, o.Value));
        }

        [Fact]
        public async Task Store_status_answers_the_service_statuses_without_job_counts()
        {
            var status = await host.Get<MELDEZODashboardDataPackage>("/api/extension/dashboard/storestatus");

            Assert.Equal(ServiceNames, status.SubServiceStatuses.Select(o => o.ServiceName).OrderBy(o => o));
            // Store status carries service statuses only, so both job-count maps stay null.
            Assert.Null(status.PendingJobsCount);
            Assert.Null(status.FailedJobsCount);
        }

        [Fact]
        public async Task Event_viewer_answers_the_events_from_the_given_index_on()
        {
            host.Store.Logger.Event(host.Store.Config.Destination, Destination.Central, "Uploaded Worksheet 501 (ID: 5) - Count to Central.");

            var all = await host.Get<MELDEZOEventViewerDataPackage>("/api/extension/dashboard/eventviewer?fromindex=0");
            var none = await host.Get<MELDEZOEventViewerDataPackage>($"/api/extension/dashboard/eventviewer?fromindex={all.FromIndex}");

            // FromIndex is where the next read resumes: reading from 0 returns FromIndex events,
            // and reading again from there returns none with the same index.
            Assert.Equal(all.FromIndex, all.Events.Count);
            Assert.Contains("Uploaded Worksheet 501 (ID: 5) - Count to Central.", all.Events.Last());
            Assert.Equal((all.FromIndex, 0), (none.FromIndex, none.Events.Count));
        }
    }
}
