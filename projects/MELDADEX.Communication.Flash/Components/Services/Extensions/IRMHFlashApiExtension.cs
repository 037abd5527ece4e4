/*
 * Sets the contract for an extension that handles HTTP requests. It has separate GET and POST
 * entry points, and each takes an action string and the current HttpContext, then asynchronously
 * returns a MELDADEXHttpResponse.
 */
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Models.Utilities;
using Microsoft.AspNetCore.Http;
using System.Threading.Tasks;

namespace MELDADEX.Communication.Flash.Components.Services.Extensions
{
	public interface IRMHFlashApiExtension : IRMHFlashExtension
	{
		Task<MELDADEXHttpResponse> ExecuteGetAction(string action, HttpContext context);

		Task<MELDADEXHttpResponse> ExecutePostAction(string action, HttpContext context);
	}
}
