using Microsoft.AspNetCore.Http;
using MELDADEX.Communication.Core.Helpers;
using MELDADEX.Communication.Flash.Components.Services.Extensions;
using MELDADEX.Communication.Flash.Models.Utilities;
using MELDADEX.Framework.Helpers;
using System.Linq;
using System.Net;

namespace MELDADEX.Communication.Flash.Components.BaseClasses
{
	/// <summary>
	/// Abstract class for developing Flash API extensions.
	/// </summary>
	public abstract class MELDADEXFlashApiExtensionBase : MELDADEXFlashExtensionBase, IRMHFlashApiExtension
	{
		/// <summary>
		/// Gets the database connection string for the extension.
		/// </summary>
		public new string ConnectionString => InitArgument.Config.MainDatabaseConnectionString;

		/// <summary>
		/// Gets the vault connection string for the extension.
		/// </summary>
		public new string VaultConnectionString => InitArgument.Config.MainVaultConnectionString;
		/// <summary>
		/// Gets the hub proxy for communication with the Flash service hub.
		/// </summary>
		public IRMHFlashHubProxy HubProxy => InitArgument.HubProxy;

		/// <summary>
		/// Executes a GET action asynchronously.
		/// </summary>
		/// <param name="action">The action to execute.</param>
		/// <param name="context">The HTTP context for the request.</param>
		/// <returns>A task that represents the asynchronous operation. The task result contains the HTTP response.</returns>
		public System.Threading.Tasks.Task<MELDADEXHttpResponse> ExecuteGetAction(string action, HttpContext context)
		{
			return OnExecuteGetAction(action, context);
		}

		/// <summary>
		/// Executes a POST action asynchronously.
		/// </summary>
		/// <param name="action">The action to execute.</param>
		/// <param name="context">The HTTP context for the request.</param>
		/// <returns>A task that represents the asynchronous operation. The task result contains the HTTP response.</returns>
		public System.Threading.Tasks.Task<MELDADEXHttpResponse> ExecutePostAction(string action, HttpContext context)
		{
			return OnExecutePostAction(action, context);
		}

		/// <summary>
		/// Creates an HTTP response with the specified HTTP status code.
		/// </summary>
		/// <param name="httpStatusCode">The HTTP status code.</param>
		/// <returns>An HTTP response with the specified status code.</returns>
		public MELDADEXHttpResponse CreateResponse(HttpStatusCode httpStatusCode)
		{
			return new MELDADEXHttpResponse
			{
				HttpStatusCode = (int)httpStatusCode,
			};
		}

		/// <summary>
		/// Creates an HTTP response with the specified response content and default status code (OK).
		/// </summary>
		/// <param name="response">The response content.</param>
		/// <returns>An HTTP response with the specified response content.</returns>
		public MELDADEXHttpResponse CreateResponse(string response)
		{
			return new MELDADEXHttpResponse
			{
				Result = response,
				HttpStatusCode = (int)HttpStatusCode.OK
			};
		}

		/// <summary>
		/// Creates an HTTP response with the specified HTTP status code and response content.
		/// </summary>
		/// <param name="httpStatusCode">The HTTP status code.</param>
		/// <param name="response">The response content.</param>
		/// <returns>An HTTP response with the specified status code and response content.</returns>
		public MELDADEXHttpResponse CreateResponse(HttpStatusCode httpStatusCode, string response)
		{
			return new MELDADEXHttpResponse
			{
				Result = response,
				HttpStatusCode = (int)httpStatusCode
			};
		}

		/// <summary>
		/// Retrieves the query name-value pairs from an HTTP request.
		/// </summary>
		/// <param name="request">The HTTP request.</param>
		/// <returns>A list of query name-value pairs.</returns>
		public System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues>> GetQueryNameValuePairs(
			HttpRequest request)
		{
			return request.Query.ToList();
		}

		/// <summary>
		/// Retrieves the body content of an HTTP request.
		/// </summary>
		/// <param name="context">The HTTP context.</param>
		/// <returns>The body content as a string.</returns>
		public async System.Threading.Tasks.Task<string> GetBodyContent(HttpContext context)
		{
			string content;

			content = await HttpContextHelper.GetBodyContent(context);

			if (DataStringHelper.IsCompressed(content))
			{
				content = DataStringHelper.Decompress(content);
			}

			return content;
		}

		/// <summary>
		/// Executes the POST action logic.
		/// </summary>
		/// <param name="action">The action to execute.</param>
		/// <param name="context">The HTTP context for the request.</param>
		/// <returns>A task that represents the asynchronous operation. The task result contains the HTTP response.</returns>
		protected virtual System.Threading.Tasks.Task<MELDADEXHttpResponse> OnExecutePostAction(string action,
			HttpContext context)
		{
			return System.Threading.Tasks.Task.FromResult(CreateResponse(HttpStatusCode.NotFound));
		}

		/// <summary>
		/// Executes the GET action logic.
		/// </summary>
		/// <param name="action">The action to execute.</param>
		/// <param name="context">The HTTP context for the request.</param>
		/// <returns>A task that represents the asynchronous operation. The task result contains the HTTP response.</returns>
		protected virtual System.Threading.Tasks.Task<MELDADEXHttpResponse> OnExecuteGetAction(string action,
			HttpContext context)
		{
			return System.Threading.Tasks.Task.FromResult(CreateResponse(HttpStatusCode.NotFound));
		}
	}
}
