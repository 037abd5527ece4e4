/*
 * Posts one request at a time to the central server's consistency-checker API on a background
 * thread and hands back the reply as text. SendRequest stores the target URL, content and callback
 * in fields, then starts the worker. OnDoWork compresses and posts the content and turns the
 * outcome into a string, and OnRunWorkerCompleted clears IsRunning and passes that string to the
 * callback. Success, HTTP errors and exceptions all arrive through the same callback, so callers
 * tell them apart by content.
 */
namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Workers
{
    using Newtonsoft.Json;
    using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Models;
    using MELDADEX.Communication.Core.Helpers;
    using MELDADEX.Framework.Helpers;
    using System;
    using System.ComponentModel;
    using System.Net.Http;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;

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

        public void SendRequest(ApiRequest apiRequest)
        {
            this.SendRequest(apiRequest.ApiAction, apiRequest.Content, apiRequest.CallBack);
        }

        public void SendRequest(string apiAction, string content, Action<string> callback)
        {
            this.currentUrl = this.ApiUrl + apiAction ;
            this.currentContent = content;

            this.callback = callback;
            this.IsRunning = true;

            // BackgroundWorker throws InvalidOperationException if it is already busy, so wait for
            // the callback before sending again.
            this.RunWorkerAsync();
        }

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            base.OnDoWork(e);

            try
            {
                HttpClientHandler handler = new HttpClientHandler();

                using (HttpClient client = new HttpClient(handler))
                {
                    client.DefaultRequestHeaders.TryAddWithoutValidation("content-type", "application/json");

                    // The compressed payload is wrapped in double quotes so the body is a JSON
                    // string literal; the blocking wait is acceptable because this runs on a
                    // worker thread.
                    HttpResponseMessage response = client.PostAsync(this.currentUrl, new StringContent("\"" + DataStringHelper.Compress(this.currentContent) + "\"", Encoding.UTF8, "application/json")).GetAwaiter().GetResult();

                    if (response.IsSuccessStatusCode)
                    {
                        string content = AsyncHelper.RunSync(response.Content.ReadAsStringAsync);

                        e.Result = DataStringHelper.Decompress(content);
                    }
                    else
                    {
                        string content = AsyncHelper.RunSync(response.Content.ReadAsStringAsync);
                        // Non-success replies are not decompressed; the text reads like "Http
                        // Error (NotFound)  body".
                        e.Result = $"Http Error ({response.StatusCode})  {content}";
                    }
                }
            }
            catch (Exception ex)
            {
                e.Result = "Exception occurs while posting job to server: " + ex.Message;

                Exception innerException = ex.InnerException;

                while (innerException != null)
                {
                    // Appends each nested inner-exception message on its own line, outermost
                    // first.
                    e.Result = e.Result?.ToString() + "\r\n" + innerException.Message;

                    innerException = innerException.InnerException;
                }
            }
        }

        protected override void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
        {
            base.OnRunWorkerCompleted(e);
            
            this.IsRunning = false;

            // IsRunning is cleared before the callback, and a null result is passed as an empty
            // string.
            this.callback?.Invoke(e.Result?.ToString() ?? string.Empty);
        }

        private Action<string> callback;
        private string currentUrl = string.Empty;
        private string currentContent = string.Empty;
    }
}
