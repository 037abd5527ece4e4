/*
 * Posts one compressed JSON string to the head-office consistency-checker API on a background
 * thread and passes the reply text back through a callback supplied by the caller. SendRequest
 * stores the target URL, body and callback in fields and then starts the worker. OnDoWork reads
 * those fields, posts the body, and stores one of three things in e.Result: the decompressed
 * reply, an HTTP error text or an exception message chain. OnRunWorkerCompleted clears IsRunning
 * and hands that text to the callback. The request lives in shared fields, and BackgroundWorker
 * throws if RunWorkerAsync is called while it is busy, so callers must wait for IsRunning to
 * become false before sending again.
 */
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Text;
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Models;
using MELDADEX.Communication.Core.Helpers;
using MELDADEX.Framework.Helpers;

namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Workers
{
    public class ApiWorker : BackgroundWorker
    {
        public ApiWorker(string centralServerUrl)
        {
            this.CentralServerUrl = centralServerUrl.TrimEnd('/');
            this.ApiUrl = this.CentralServerUrl + "/api/Extension/ConsistencyChecker/";
        }

        public bool IsRunning { get; private set; }

        public string CentralServerUrl { get; }

        public string ApiUrl { get; }

        private string currentUrl = string.Empty;
        private string currentContent = string.Empty;
        private Action<string> callback;

        public void SendRequest(ApiRequest apiRequest)
        {
            this.SendRequest(apiRequest.ApiAction, apiRequest.Content, apiRequest.CallBack);
        }

        public void SendRequest(string apiAction, string content, Action<string> callback)
        {
            // The action name is appended to ApiUrl as it is, so it must carry no leading slash.
            this.currentUrl = this.ApiUrl + apiAction;
            this.currentContent = content;
            this.callback = callback;

            // IsRunning turns true before the worker starts and stays true until
            // OnRunWorkerCompleted runs.
            this.IsRunning = true;
            this.RunWorkerAsync();
        }

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            base.OnDoWork(e);
            try
            {
                var httpClientHandler = new HttpClientHandler();

                using (var httpClient = new HttpClient(httpClientHandler))
                {
                    httpClient.Timeout = TimeSpan.FromMinutes(5);
                    httpClient.DefaultRequestHeaders.TryAddWithoutValidation("content-type", "application/json");
                    // The compressed payload is wrapped in quotes, so the body is a JSON string
                    // literal. Blocking on the result here only holds up the background thread.
                    var response = httpClient
                        .PostAsync(currentUrl, new StringContent("\"" + DataStringHelper.Compress(currentContent) + "\"", Encoding.UTF8, "application/json"))
                        .GetAwaiter().GetResult();
                    // A success body is decompressed before it is returned. An error body is
                    // returned raw, after the status code.
                    if (response.IsSuccessStatusCode)
                    {
                        var data = AsyncHelper.RunSync(response.Content.ReadAsStringAsync);
                        e.Result = DataStringHelper.Decompress(data);
                    }
                    else
                    {
                        var contents = AsyncHelper.RunSync(response.Content.ReadAsStringAsync);
                        e.Result = string.Format("Http Error ({0})  {1}", response.StatusCode, contents);
                    }
                }
            }
            catch (Exception ex)
            {
                // The messages of every nested inner exception are appended, one per line, so the
                // callback sees the whole chain.
                e.Result = "Exception occurs while posting job to server: " + ex.Message;
                var iEx = ex.InnerException;
                while (iEx != null)
                {
                    e.Result += "\r\n" + iEx.Message;
                    iEx = iEx.InnerException;
                }
            }
        }

        protected override void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
        {
            base.OnRunWorkerCompleted(e);
            this.IsRunning = false;
            // A null result reaches the callback as an empty string, never as null.
            this.callback?.Invoke(e.Result?.ToString() ?? string.Empty);
        }
    }
}
