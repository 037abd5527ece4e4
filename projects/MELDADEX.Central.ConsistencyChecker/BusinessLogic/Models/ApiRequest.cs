/*
 * Bundles an API action name, a JSON string body and a reply callback for ApiWorker.SendRequest,
 * which reads only ApiAction, Content and CallBack. The object overload serializes its content
 * with Json.NET and then chains to the string overload. That overload tags the request with
 * Guid.Empty. ID and Number are alternative tags: each constructor sets one and leaves the other
 * at its default.
 */
using System;
using Newtonsoft.Json;

namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Models
{
    public struct ApiRequest
    {
        public ApiRequest(string url, object content, Action<string> callBack)
            : this(url, JsonConvert.SerializeObject(content), callBack)
        {
        }

        public ApiRequest(string url, string content, Action<string> callBack)
            : this(Guid.Empty, url, content, callBack)
        {
        }

        public ApiRequest(Guid id, string url, string content, Action<string> callBack)
        {
            this.ID = id;
            this.Number = 0;
            this.ApiAction = url;
            this.Content = content;
            this.CallBack = callBack;
        }
        
        public ApiRequest(int number, string url, string content, Action<string> callBack)
        {
            this.ID = Guid.Empty;
            this.Number = number;
            this.ApiAction = url;
            this.Content = content;
            this.CallBack = callBack;
        }

        public Guid ID { get; set; }
        public int Number { get; set; }
        public string ApiAction { get; set; }
        public string Content { get; set; }
        public Action<string> CallBack { get; set; }

    }
}
