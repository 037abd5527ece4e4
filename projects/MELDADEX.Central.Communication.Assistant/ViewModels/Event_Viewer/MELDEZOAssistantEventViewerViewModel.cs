/*
 * Shows the hub's transfer events. While the view is loaded, a timer asks the hub's dashboard API
 * for the events after the last index it has read (eventviewer?fromindex=N) every
 * EventViewerRefreshInterval, adds them newest first and keeps the index the hub returns, so each
 * event is read once. The first request starts at 0 and so brings every event the hub still holds.
 * A failed request is skipped and tried again on the next tick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using MELDADEX.Central.Communication.Assistant.Base;
using MELDADEX.Central.Communication.Models;
using MELDADEX.Communication.Core.Helpers;
using MELDADEX.Communication.Flash.Models;
using MELDADEX.Framework.UI;
using MELDADEX.Framework.UI.Helpers;
using Newtonsoft.Json;

namespace MELDADEX.Central.Communication.Assistant.ViewModels.Event_Viewer
{
    public class MELDEZOAssistantEventViewerViewModel : MELDEZOAssistantViewModelBase, IRMHCAssistantEventViewerViewModel
    {
        private readonly Timer refreshTimer;
        private int fromIndex;
        private bool isLoaded;

        public MELDEZOAssistantEventViewerViewModel()
        {
            Events = new ObservableRangeCollection<MELDADEXFlashEventLogEntry>();
            refreshTimer = new Timer(AssistantContext.EventViewerRefreshInterval);
            refreshTimer.Elapsed += RefreshTimer_Elapsed;
            refreshTimer.AutoReset = false;
        }

        public ObservableRangeCollection<MELDADEXFlashEventLogEntry> Events { get; }

        protected override void OnViewLoaded()
        {
            base.OnViewLoaded();
            isLoaded = true;
            RefreshTimer_Elapsed(this, null);
        }

        protected override void OnViewUnloaded()
        {
            base.OnViewUnloaded();
            isLoaded = false;
            refreshTimer.Stop();
        }

        private async void RefreshTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                var package = await GetEventViewerDataPackage(fromIndex);
                if (package != null)
                {
                    var newEvents = ParseEvents(package.Events);
                    fromIndex = package.FromIndex;
                    if (newEvents.Count > 0)
                    {
                        ThreadHelper.RunInMainThread(() =>
                        {
                            foreach (var entry in newEvents)
                            {
                                Events.Insert(0, entry);
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                AssistantContext?.Logger?.Error(ex);
            }
            finally
            {
                if (isLoaded)
                {
                    refreshTimer.Start();
                }
            }
        }

        /// <summary>
        /// Each event is the JSON of a flash event log entry; text that is not one is dropped.
        /// </summary>
        private static List<MELDADEXFlashEventLogEntry> ParseEvents(IEnumerable<string> events)
        {
            var entries = new List<MELDADEXFlashEventLogEntry>();
            foreach (var text in events ?? Enumerable.Empty<string>())
            {
                try
                {
                    var entry = JsonConvert.DeserializeObject<MELDADEXFlashEventLogEntry>(text);
                    if (entry != null)
                    {
                        entries.Add(entry);
                    }
                }
                catch (JsonException)
                {
                }
            }

            return entries;
        }

        private async Task<MELDEZOEventViewerDataPackage> GetEventViewerDataPackage(int index)
        {
            if (FlashHubConfig == null || FlashHubConfig.InputGateways.Count == 0)
            {
                return null;
            }

            return await ApiConsumerHelper.QueryApi<MELDEZOEventViewerDataPackage>($"{FlashHubConfig.InputGateways[0].FullUrl}/api/extension/dashboard/eventviewer?fromindex={index}");
        }
    }
}
