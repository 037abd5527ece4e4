using Newtonsoft.Json;
using MELDADEX.Communication.Core.Helpers;
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Text;
using System.Web.Http;

namespace MELDADEX.Central.Communication.Workers
{
    /// <summary>
    /// Describes a request that is sent to the central server API.
    /// </summary>
    public struct CentralApiRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CentralApiRequest" /> struct.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <param name="content">The content.</param>
        /// <param name="callBack">The call back.</param>
        public CentralApiRequest(string url, object content, Action<string> callBack) : this(url, content, callBack, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CentralApiRequest"/> struct.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <param name="content">The serialize-able object represents the content.</param>
        /// <param name="callBack">The call back.</param>
        /// <param name="startRequest">The start request.</param>
        public CentralApiRequest(string url, object content, Action<string> callBack, Action<CentralApiRequest> startRequest)
            : this(Guid.Empty, url, JsonConvert.SerializeObject(content), callBack, startRequest)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CentralApiRequest" /> struct.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <param name="content">The content.</param>
        /// <param name="callBack">The call back.</param>
        public CentralApiRequest(string url, string content, Action<string> callBack)
            : this(Guid.Empty, url, content, callBack)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CentralApiRequest" /> struct.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <param name="content">The content.</param>
        /// <param name="callBack">The call back.</param>
        /// <param name="startRequest">The start request.</param>
        public CentralApiRequest(string url, string content, Action<string> callBack, Action<CentralApiRequest> startRequest)
            : this(Guid.Empty, url, content, callBack, startRequest)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CentralApiRequest"/> struct.
        /// </summary>
        /// <param name="id">The unique identifier.</param>
        /// <param name="url">The URL.</param>
        /// <param name="content">The content.</param>
        /// <param name="callBack">The call back.</param>
        public CentralApiRequest(Guid id, string url, string content, Action<string> callBack) : this(id, url, content, callBack, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CentralApiRequest"/> struct.
        /// </summary>
        /// <param name="id">The unique identifier.</param>
        /// <param name="url">The URL.</param>
        /// <param name="content">The content.</param>
        /// <param name="callBack">The call back.</param>
        /// <param name="startRequest">The start request.</param>
        public CentralApiRequest(Guid id, string url, string content, Action<string> callBack, Action<CentralApiRequest> startRequest)
        {
            this.ID = id;
            this.ApiAction = url;
            this.Content = content;
            this.CallBack = callBack;
            this.StartRequest = startRequest;
        }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public Guid ID { get; set; }

        /// <summary>
        /// Gets or sets the URL.
        /// </summary>
        /// <value>
        /// The URL.
        /// </value>
        public string ApiAction { get; set; }

        /// <summary>
        /// Gets or sets the content.
        /// </summary>
        /// <value>
        /// The content.
        /// </value>
        public string Content { get; set; }

        /// <summary>
        /// Gets or sets the call back.
        /// </summary>
        /// <value>
        /// The call back.
        /// </value>
        public Action<string> CallBack { get; set; }

        /// <summary>
        /// Gets or sets the start request.
        /// </summary>
        /// <value>
        /// The start request.
        /// </value>
        public Action<CentralApiRequest> StartRequest { get; set; }
    }

    /// <summary>
    /// Background worker for for sending HTTP request to the central server.
    /// </summary>
    public class CentralApiWorker : BackgroundWorker
    {
        #region Fields

        private string currentUrl = string.Empty;
        private string currentContent = string.Empty;
        private Action<string> callback;

        #region Store header to verify
        private int? storeId = null;
        private string storeKey = string.Empty;
        #endregion

        #endregion

        #region Constructors

        public CentralApiWorker(string centralServerUrl)
        {
            this.CentralServerUrl = centralServerUrl;
        }

        public CentralApiWorker(string centralServerUrl, int storeId, string storeKey)
        {
            this.CentralServerUrl = centralServerUrl;
            this.storeId = storeId;
            this.storeKey = storeKey;
        }

        #endregion

        #region Properties

        public bool IsRunning { get; private set; }

        public string CentralServerUrl { get; }
        #endregion

        #region Methods

        public void SendRequest(CentralApiRequest apiRequest)
        {
            if (apiRequest.StartRequest != null)
                apiRequest.StartRequest.Invoke(apiRequest);

            SendRequest(apiRequest.ApiAction, apiRequest.Content, apiRequest.CallBack);
        }

        public void SendRequest(string apiAction, string content, Action<string> callback)
        {
            if (this.IsBusy)
                throw new InvalidOperationException("The worker is currently busy and cannot run multiple requests concurrently.");

            this.currentUrl = this.CentralServerUrl + "/api/" + apiAction;
            this.currentContent = content;
            this.callback = callback;

            this.IsRunning = true;
            this.RunWorkerAsync();
        }

        #endregion

        #region Overriden Function

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            base.OnDoWork(e);
            try
            {
                HttpClientHandler httpClientHandler = new HttpClientHandler();

                using (HttpClient client = new HttpClient(httpClientHandler))
                {
                    client.DefaultRequestHeaders.TryAddWithoutValidation("content-type", "application/json");

                    #region Set store in header to verify
                    if (storeId.HasValue) { client.DefaultRequestHeaders.TryAddWithoutValidation("AuthStoreID", storeId.Value.ToString()); }
                    if (!string.IsNullOrEmpty(this.storeKey)) { client.DefaultRequestHeaders.TryAddWithoutValidation("AuthStoreKey", "Bearer " + this.storeKey); }
                    #endregion

                    client.Timeout = new TimeSpan(0, 10, 0);
                    HttpResponseMessage response = client
                                                    .PostAsync(currentUrl, new StringContent(DataStringHelper.Compress(this.currentContent), Encoding.UTF8, "application/json"))
                                                    .GetAwaiter().GetResult();

                    string jsonResponse = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    if (response.IsSuccessStatusCode)
                    {
                        e.Result = DataStringHelper.Decompress(jsonResponse);
                    }
                    else
                    {
                        HttpError jsonError = JsonConvert.DeserializeObject<HttpError>(jsonResponse);
                        if (jsonError != null)
                        {
                            e.Result = jsonError.Message + "\r\n" + jsonError.ExceptionMessage;
                        }
                        else
                            e.Result = jsonResponse;
                    }
                }
            }
            catch (Exception ex)
            {
                e.Result = "Exception occurs while posting job to server: " + ex.Message;

                Exception innerException = ex.InnerException;
                while (innerException != null)
                {
                    e.Result += "\r\n" + innerException.Message;
                    innerException = innerException.InnerException;
                }
            }
        }

        protected override void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
        {
            base.OnRunWorkerCompleted(e);

            var jsonResponse = e.Result?.ToString() ?? string.Empty;
            if (DataStringHelper.IsCompressed(jsonResponse))
                jsonResponse = DataStringHelper.Decompress(jsonResponse);

            this.callback?.Invoke(jsonResponse);
            this.IsRunning = false;
        }

        #endregion
    }
}
