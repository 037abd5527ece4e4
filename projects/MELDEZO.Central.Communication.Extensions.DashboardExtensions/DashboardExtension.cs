/*
 * Exposes a MEF-exported Flash API extension named "dashboard" that answers three GET actions by
 * building a data package from the shared FlashContext and returning it compressed by
 * DataStringHelper. The event cache is fetched during initialization, and the EventCache property
 * retries the lookup on later reads. The event viewer returns cached events from a client-supplied
 * index up to the cache's current count. It also reports that count so the client can request the
 * next delta.
 */
using System;
using System.Composition;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using MELDADEX.Central.Communication.Models;
using MELDADEX.Communication.Core.Helpers;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components.BaseClasses;
using MELDADEX.Communication.Flash.Components.Services.Extensions;
using MELDADEX.Communication.Flash.Models.Utilities;
using MELDADEX.Framework.Structural;

namespace MELDEZO.Central.Communication.Extensions.DashboardExtensions
{
    [Export(typeof(IRMHFlashApiExtension))]
    public class DashboardExtension : MELDADEXFlashApiExtensionBase
    {
        private IRMHMemoryCache eventCache;

        public DashboardExtension()
        {
        }

        public override string Name
        {
            get { return "dashboard"; }
        }

        public IRMHMemoryCache EventCache
        {
            get
            {
                // The lookup is attempted only after initialization. A failing lookup is swallowed
                // and leaves the field null, so the next read tries again.
                if (eventCache == null && IsInitialized)
                {
                    try
                    {
                        eventCache = FlashContext.CacheManager.GetEventCache();

                    }
                    catch { }

                }
                return eventCache;
            }
        }

        public override Guid ExtensionGuid => new Guid("{68383D3F-055B-4849-98E7-795459BE63EC}");

        protected override void OnInitialize(MELDADEXFlashExtensionInitArgument argument)
        {
            base.OnInitialize(argument);

            if (eventCache == null)
            {
                eventCache = FlashContext.CacheManager.GetEventCache();
            }
        }

        protected override Task<MELDADEXHttpResponse> OnExecuteGetAction(string action, HttpContext context)
        {
            var respondString = string.Empty;

            // Each matched action compresses its package. An unmatched action leaves the string
            // empty.
            switch (action)
            {
                case "dashboard": respondString = DataStringHelper.Compress(GetDashboard(context.Request)); break;
                case "storestatus": respondString = DataStringHelper.Compress(GetStoreStatus(context.Request)); break;
                case "eventviewer": respondString = DataStringHelper.Compress(GetEventViewer(context.Request)); break;
            }

            // An empty or whitespace result hands the request to the base class handler.
            if (!string.IsNullOrWhiteSpace(respondString))
            {
                return Task.FromResult(CreateResponse(respondString));
            }

            return base.OnExecuteGetAction(action, context);
        }

        private MELDEZODashboardDataPackage GetStoreStatus(HttpRequest request)
        {
            var pack = new MELDEZODashboardDataPackage();

            pack.OverseaHubStatuses = FlashContext.OverseaHubStatuses.Values.ToList();
            pack.SubServiceStatuses = FlashContext.SubServiceStatuses.Values.ToList();
            // Store status reports only hub and sub-service statuses and leaves both job counts
            // null.
            pack.PendingJobsCount = null;
            pack.FailedJobsCount = null;

            return pack;
        }

        private MELDEZODashboardDataPackage GetDashboard(HttpRequest request)
        {
            var pack = new MELDEZODashboardDataPackage();

            pack.OverseaHubStatuses = FlashContext.OverseaHubStatuses.Values.ToList();
            pack.SubServiceStatuses = FlashContext.SubServiceStatuses.Values.ToList();
            pack.PendingJobsCount = FlashContext.PendingJobsCount.ToList();
            pack.FailedJobsCount = FlashContext.FailedJobsCount.ToList();

            return pack;
        }

        private MELDEZOEventViewerDataPackage GetEventViewer(HttpRequest request)
        {
            var pack = new MELDEZOEventViewerDataPackage();

            if (EventCache == null)
            {
                return pack;
            }

            // This stays -1 when no fromindex key is sent. A present but unparsable value makes
            // TryParse set it to 0, so every cached event is returned.
            var fromIndex = -1;
            var queryString = GetQueryNameValuePairs(request);
            foreach (var iQuery in queryString)
            {
                var key = iQuery.Key.ToLower();
                switch (key)
                {
                    case "fromindex": int.TryParse((string)iQuery.Value, out fromIndex); break;
                }
            }

            // get delta event
            var newEvents = EventCache.ReadNew().ToList();
            // The current count goes back to the client, which can send it as the next fromindex.
            pack.FromIndex = EventCache.Count;

            // For example, fromindex 5 with a count of 5 returns only the new index and no events.
            if (fromIndex < 0 || fromIndex == EventCache.Count)
                return pack; // no new event

            // An index past the end restarts from the start. For example, fromindex 10 with a
            // count of 4 returns all four entries.
            if (fromIndex > EventCache.Count)
                fromIndex = 0;

            for (var i = fromIndex; i < EventCache.Count; i++)
            {
                var msg = EventCache.ReadAt(i);
                // Null or empty slots are skipped, so the event list can be shorter than the index
                // range.
                if (!string.IsNullOrEmpty(msg))
                {
                    pack.Events.Add(msg);
                }
            }
            return pack;
        }
    }
}
