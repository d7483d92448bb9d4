using System;
using System.Net;
using Net.Tortevik.Destination.SkyDrive.Resources;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Net.Tortevik.Destination.SkyDrive.Business
{
    /// <summary>
    /// Turns a reply into a single exception or none; callers throw whatever it returns.
    /// </summary>
    static class ResponseChecker
    {
        internal static bool HasError(IRestResponse response, out Exception exception)
        {
            // Transport failures, such as timeouts or refused connections, come first.
            if (response.ErrorException != null)
            {
                exception = response.ErrorException;
                return true;
            }

            exception = response.IsSuccessful ? null : GetError(response.StatusCode, response.Content);
            return exception != null;
        }

        /// <summary>
        /// The APIs answer {"error": {"code", "message"}}, the token endpoints {"error", "error_description"};
        /// a reply without either is told by its status.
        /// </summary>
        internal static Exception GetError(HttpStatusCode statusCode, string content)
        {
            var data = string.IsNullOrEmpty(content) ? new JObject() : JObject.Parse(content);
            var error = data["error"];
            var description = error == null
                                  ? statusCode.ToString()
                                  : error.Type == JTokenType.Object
                                        ? string.Format("{0}: {1}", error.Value<string>("code"), error.Value<string>("message"))
                                        : string.Format("{0}: {1}", error, data.Value<string>("error_description"));
            return new InvalidOperationException(string.Format(LocalStrings.SkyDriveErrorMessage1, description));
        }
    }
}
