// Stand-in for the Exceptionless error-reporting client: builds events from exceptions and runs
// them through the SubmittingEvent handlers, then drops them. Nothing is ever sent anywhere.
using System;
using System.Collections.Generic;

namespace Exceptionless
{
    public class ExceptionlessConfiguration
    {
        public string ApiKey { get; set; }
    }

    public class ExceptionlessClient
    {
        private static readonly Lazy<ExceptionlessClient> defaultClient = new Lazy<ExceptionlessClient>(() => new ExceptionlessClient());
        // One outbox for the whole process, so ProcessQueue on any client empties what every client queued.
        private static readonly Queue<Models.Event> queue = new Queue<Models.Event>();

        public static ExceptionlessClient Default => defaultClient.Value;

        public ExceptionlessConfiguration Configuration { get; } = new ExceptionlessConfiguration();

        public event EventHandler<EventSubmittingEventArgs> SubmittingEvent;

        /// <summary>Runs the SubmittingEvent handlers; an event they do not cancel is queued.</summary>
        public void SubmitEvent(Models.Event ev, bool isUnhandledError = false)
        {
            var args = new EventSubmittingEventArgs(this, ev, isUnhandledError);
            SubmittingEvent?.Invoke(this, args);
            if (!args.Cancel)
            {
                lock (queue) queue.Enqueue(ev);
            }
        }

        /// <summary>Empties the outbox; this stand-in has no server, so the events are discarded.</summary>
        public void ProcessQueue()
        {
            lock (queue) queue.Clear();
        }
    }

    public class EventSubmittingEventArgs : EventArgs
    {
        public EventSubmittingEventArgs(ExceptionlessClient client, Models.Event ev, bool isUnhandledError)
        {
            Client = client;
            Event = ev;
            IsUnhandledError = isUnhandledError;
        }

        public ExceptionlessClient Client { get; }
        public Models.Event Event { get; }
        public bool IsUnhandledError { get; }
        public bool Cancel { get; set; }
    }

    public class EventBuilder
    {
        private readonly ExceptionlessClient client;

        public EventBuilder(Models.Event ev, ExceptionlessClient client)
        {
            Target = ev;
            this.client = client;
        }

        public Models.Event Target { get; }

        /// <summary>Attaches data under the given name; maxDepth is kept with it but not applied.</summary>
        public EventBuilder AddObject(object data, string name, int? maxDepth = null)
        {
            Target.Data[name] = data;
            return this;
        }

        public void Submit()
        {
            client.SubmitEvent(Target);
        }
    }

    public static class ExceptionlessExtensions
    {
        /// <summary>Starts an error event for the exception on the given client (the default one if none).</summary>
        public static EventBuilder ToExceptionless(this Exception exception, ExceptionlessClient client = null)
        {
            var ev = new Models.Event { Type = Models.Event.KnownTypes.Error, Message = exception.Message, Date = DateTimeOffset.Now };
            ev.Data[Models.Event.KnownDataKeys.Error] = new Models.Data.Error
            {
                Type = exception.GetType().FullName,
                Message = exception.Message,
                Code = (exception as System.Net.Http.HttpRequestException)?.StatusCode is System.Net.HttpStatusCode status ? ((int)status).ToString() : null,
                StackTrace = exception.StackTrace
            };
            return new EventBuilder(ev, client ?? ExceptionlessClient.Default);
        }

        public static bool IsNotFound(this Models.Event ev) => ev.Type == Models.Event.KnownTypes.NotFound;

        public static Models.Data.Error GetError(this Models.Event ev)
            => ev.Data.TryGetValue(Models.Event.KnownDataKeys.Error, out object error) ? error as Models.Data.Error : null;
    }
}

namespace Exceptionless.Models
{
    public class Event
    {
        public static class KnownTypes
        {
            public const string Error = "error";
            public const string NotFound = "404";
        }

        public static class KnownDataKeys
        {
            public const string Error = "@error";
        }

        public string Type { get; set; }
        public string Message { get; set; }
        public DateTimeOffset Date { get; set; }
        public System.Collections.Generic.Dictionary<string, object> Data { get; } = new System.Collections.Generic.Dictionary<string, object>();
    }
}

namespace Exceptionless.Models.Data
{
    public class Error
    {
        public string Type { get; set; }
        public string Message { get; set; }
        public string Code { get; set; }
        public string StackTrace { get; set; }
    }
}
