/*
 * Stands in for ASP.NET Web API's System.Web.Http.HttpError (not available on .NET 10): the error
 * body a Web API server returns, of which CentralApiWorker reads Message and ExceptionMessage.
 */
namespace System.Web.Http
{
    internal sealed class HttpError
    {
        public string Message { get; set; }

        public string ExceptionMessage { get; set; }
    }
}
