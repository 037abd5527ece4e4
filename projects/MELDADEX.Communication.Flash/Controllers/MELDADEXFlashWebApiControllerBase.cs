/*
 * Shared helpers for web API controllers. The CreateResponse overloads build a
 * MELDADEXHttpResponse with an integer status code, using 200 when only a result string is given.
 * GetQueryNameValuePairs copies the query string into a list, and GetBodyContent reads the body
 * and decompresses it when the helper reports it as compressed.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using MELDADEX.Communication.Core.Helpers;
using MELDADEX.Communication.Flash.Models.Utilities;
using MELDADEX.Framework.Helpers;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace MELDADEX.Communication.Flash.Controllers
{
    public class MELDADEXFlashWebApiControllerBase
    {
        public MELDADEXHttpResponse CreateResponse(HttpStatusCode httpStatusCode)
        {
            return new MELDADEXHttpResponse { HttpStatusCode = (int)httpStatusCode };
        }
        public MELDADEXHttpResponse CreateResponse(string response)
        {
            return new MELDADEXHttpResponse { Result = response, HttpStatusCode = (int)HttpStatusCode.OK };
        }
        public MELDADEXHttpResponse CreateResponse(HttpStatusCode httpStatusCode, string response)
        {
            return new MELDADEXHttpResponse { Result = response, HttpStatusCode = (int)httpStatusCode };
        }

        public List<KeyValuePair<string, StringValues>> GetQueryNameValuePairs(HttpRequest request)
        {
            return request.Query.ToList();
        }

        /// <summary>
        /// Whether decompression happens depends only on DataStringHelper.IsCompressed applied to
        /// the text read. Content it does not flag is returned exactly as read.
        /// </summary>
        public async Task<string> GetBodyContent(HttpContext context)
        {
            string content = await HttpContextHelper.GetBodyContent(context);
            if (DataStringHelper.IsCompressed(content))
            {
                content = DataStringHelper.Decompress(content);
            }
            return content;
        }

    }
}
