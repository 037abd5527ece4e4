/*
 * Builds MELDADEXServiceResult objects carrying a status code, a message and optionally a DTO
 * package. Ok covers success; the internal server error and service unavailable factories, in
 * single-package, package-list and message-only forms, delegate to the two ServerError overloads;
 * IsOk checks a result. HTTP responses become results by reading the body and deserializing it as
 * a service result, with a fallback built from the status code and raw body when parsing fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using MELDADEX.Framework.Extensions;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Framework.Helpers
{
    /// <summary>
    ///     Helper Class for Results
    /// </summary>
    public static class ServiceResults
    {
        public static IRMHServiceResult CreateNew(IRMHDataTransferObject package)
        {
            return new MELDADEXServiceResult(package);
        }
        /// <summary>
        /// Blocking wrapper over CreateNewAsync. Running the work through Task.Run and waiting on
        /// it keeps the awaits off the caller's synchronization context, which avoids a deadlock
        /// when this is called from a UI or other single-threaded context.
        /// </summary>
        public static IRMHServiceResult CreateNew(HttpResponseMessage httpResponse)
        {
            return Task.Run(async () => {
                return await CreateNewAsync(httpResponse);
            }).GetAwaiter().GetResult();
        }
        public static async Task<IRMHServiceResult> CreateNewAsync(HttpResponseMessage httpResponse)
        {
            // The whole body is read as text before parsing so it can serve as the error message
            // if parsing fails.
            var otherResult = await httpResponse.Content.ReadAsStringAsync();
            IRMHServiceResult result;


            // A body that parses keeps whatever status the JSON carried; the HTTP status code is
            // only used when parsing throws.
            try
            {
                result = otherResult.DeserializeDTOParam<MELDADEXServiceResult>();
            }
            catch
            {
                // Fallback: the HTTP status code and the raw body text take the place of the
                // parsed result.
                result = new MELDADEXServiceResult
                {
                    StatusResult = httpResponse.StatusCode,
                    StatusMessage = otherResult
                };
            }

            return result;
        }
        public static IRMHServiceResult Ok(IRMHDataTransferObject package)
        {
            var result = new MELDADEXServiceResult(package)
            {
                StatusResult = HttpStatusCode.OK
            };
            return result;
        }

        public static IRMHServiceResult Ok()
        {
            var result = new MELDADEXServiceResult()
            {
                StatusResult = HttpStatusCode.OK
            };
            return result;
        }

        /// <summary>
        /// A null result counts as not OK, and only HttpStatusCode.OK passes, so other success
        /// codes such as 201 are treated as failures.
        /// </summary>
        public static bool IsOk(this IRMHServiceResult result)
        {
            var res = result != null && result.StatusResult == HttpStatusCode.OK;
            return res;
        }

        public static IRMHServiceResult InternalServerError(IRMHDataTransferObject package, string errorMessage)
        {
            return ServerError(package, errorMessage, HttpStatusCode.InternalServerError);
        }
        /// <summary>
        /// Builds one result per package, all with the same message; an empty list gives an empty
        /// list.
        /// </summary>
        public static List<IRMHServiceResult> InternalServerError(List<IRMHDataTransferObject> packages, string errorMessage)
        {
            return packages.Select(o => InternalServerError(o, errorMessage)).ToList();
        }

        public static IRMHServiceResult InternalServerError(string errorMessage)
        {
            return ServerError(errorMessage, HttpStatusCode.InternalServerError);
        }

        public static List<IRMHServiceResult> ServiceUnavailable(List<IRMHDataTransferObject> packages, string errorMessage)
        {
            return packages.Select(o => ServiceUnavailable(o, errorMessage)).ToList();
        }

        public static IRMHServiceResult ServiceUnavailable(IRMHDataTransferObject package, string errorMessage)
        {
            return ServerError(package, errorMessage, HttpStatusCode.ServiceUnavailable);
        }
        public static IRMHServiceResult ServiceUnavailable(string errorMessage)
        {
            return ServerError(errorMessage, HttpStatusCode.ServiceUnavailable);
        }

        /// <summary>
        /// Shared builder for the package-carrying results; the code is used as given, so any
        /// status can be produced.
        /// </summary>
        public static IRMHServiceResult ServerError(IRMHDataTransferObject package, string errorMessage, HttpStatusCode code)
        {
            var result = new MELDADEXServiceResult(package)
            {
                StatusResult = code,
                StatusMessage = errorMessage
            };
            return result;
        }

        /// <summary>
        /// Counterpart for results that carry no package, only a code and a message.
        /// </summary>
        public static IRMHServiceResult ServerError(string errorMessage, HttpStatusCode code)
        {
            var result = new MELDADEXServiceResult()
            {
                StatusResult = code,
                StatusMessage = errorMessage
            };
            return result;
        }



        /// <summary>
        /// Copies readable public source properties into same-named destination properties whose
        /// setter is not private or static and whose type accepts the source value; a property
        /// failing any check is skipped silently.
        /// </summary>
        static void CopyProperties(this object source, object destination)
        {
            // If any this null throw an exception
            if (source == null || destination == null)
                throw new Exception("Source or/and Destination Objects are null");
            // Getting the Types of the objects
            Type typeDest = destination.GetType();
            Type typeSrc = source.GetType();

            // Iterate the Properties of the source instance and  
            // populate their destination counterparts  
            PropertyInfo[] srcProps = typeSrc.GetProperties();
            foreach (PropertyInfo srcProp in srcProps)
            {
                if (!srcProp.CanRead)
                {
                    continue;
                }
                PropertyInfo targetProperty = typeDest.GetProperty(srcProp.Name);
                if (targetProperty == null)
                {
                    continue;
                }
                if (!targetProperty.CanWrite)
                {
                    continue;
                }
                // A writable property may still have a private setter; those are left alone.
                if (targetProperty.GetSetMethod(true) != null && targetProperty.GetSetMethod(true).IsPrivate)
                {
                    continue;
                }
                // Static properties are skipped because they belong to the type, not to the
                // destination instance.
                if ((targetProperty.GetSetMethod().Attributes & MethodAttributes.Static) != 0)
                {
                    continue;
                }
                // Assignability, not equality, is required and no conversion is tried: a string
                // fits an object destination, but an int does not fit a long one.
                if (!targetProperty.PropertyType.IsAssignableFrom(srcProp.PropertyType))
                {
                    continue;
                }
                targetProperty.SetValue(destination, srcProp.GetValue(source, null), null);
            }
        }
    }
}
