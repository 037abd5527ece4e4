/*
 * Sends the sync's requests to the central server's REST API one at a time, priority requests
 * first. Each request is queued with a function that reads its store data; that data is read only
 * when the request's turn comes and is sent as the request's DataTable. The next request goes out
 * once the previous one's callback has returned, and IsFree is true once no request is queued,
 * sending or in its callback.
 */
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Threading;
using MELDADEX.Central.Communication.Workers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MELDADEX.Central.Tool.InitialSync.Client.Helpers
{
    public static class CentralHelper
    {
        private static readonly ConcurrentQueue<(CentralApiRequest Request, Func<CentralApiRequest, DataTable> GetData)> PriorityQueue = new();
        private static readonly ConcurrentQueue<(CentralApiRequest Request, Func<CentralApiRequest, DataTable> GetData)> Queue = new();
        private static string centralServerUrl;
        private static int storeId;
        private static string storeKey;
        private static int pending;
        private static int sending;

        public static void Initialize(string centralRestServerUrl, int currentStoreId, string currentStoreKey)
        {
            centralServerUrl = centralRestServerUrl?.TrimEnd('/');
            storeId = currentStoreId;
            storeKey = currentStoreKey;
        }

        public static void Enqueue(CentralApiRequest request, Func<CentralApiRequest, DataTable> getData)
        {
            Interlocked.Increment(ref pending);
            Queue.Enqueue((request, getData));
            SendNext();
        }

        public static void EnqueuePriority(CentralApiRequest request, Func<CentralApiRequest, DataTable> getData)
        {
            Interlocked.Increment(ref pending);
            PriorityQueue.Enqueue((request, getData));
            SendNext();
        }

        public static bool IsFree()
        {
            return Volatile.Read(ref pending) == 0;
        }

        private static void SendNext()
        {
            if (Interlocked.CompareExchange(ref sending, 1, 0) != 0)
                return;

            if (!PriorityQueue.TryDequeue(out var next) && !Queue.TryDequeue(out next))
            {
                Volatile.Write(ref sending, 0);
                // A request queued while the flag was still set would otherwise wait for the next one.
                if (!PriorityQueue.IsEmpty || !Queue.IsEmpty) SendNext();
                return;
            }

            CentralApiRequest request = next.Request;
            Action<string> callBack = request.CallBack;
            request.CallBack = responseText =>
            {
                try
                {
                    callBack?.Invoke(responseText);
                }
                finally
                {
                    Interlocked.Decrement(ref pending);
                    Volatile.Write(ref sending, 0);
                    SendNext();
                }
            };

            try
            {
                JObject content = JObject.Parse(request.Content);
                content["DataTable"] = JToken.FromObject(next.GetData(request));
                request.Content = content.ToString(Formatting.None);
            }
            catch (Exception ex)
            {
                // Answered like a request that failed to post: the callback gets the error text.
                request.StartRequest?.Invoke(request);
                request.CallBack("Exception occurs while reading the store data: " + ex.Message);
                return;
            }

            new CentralApiWorker(centralServerUrl, storeId, storeKey).SendRequest(request);
        }
    }
}
