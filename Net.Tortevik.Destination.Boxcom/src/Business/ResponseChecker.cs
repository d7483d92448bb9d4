/*
 * Decides whether a RestSharp response from Box is a failure and builds the exception for it. It
 * checks in order: a transport exception, then an empty body, then a JSON body whose type is
 * error. The HTTP status alone is not tested, so callers that need a particular status check it
 * themselves first.
 */
using System;
using System.Linq;
using Net.Tortevik.Destination.Boxcom.Resources;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Net.Tortevik.Destination.Boxcom.Business
{
    static class ResponseChecker
    {
        internal static bool HasError(IRestResponse response, out Exception exception)
        {
            if (response.ErrorException != null)
            {
                exception = response.ErrorException;
                return true;
            }

            // With no body, a header carrying error_description supplies the message. For example,
            // error="invalid_token", error_description="expired" is split on commas and then on
            // '=', giving "expired" with its quotes kept. A description containing '=' fails the
            // two-part test and falls back to the status-code message, as does any empty body
            // without such a header.
            if (String.IsNullOrEmpty(response.Content))
            {
                var error = response.Headers.FirstOrDefault(x => x.Value is String && ((String)x.Value).Contains("error_description"));
                if (error != null)
                {
                    var errorDescription = error.Value as String;
                    if (errorDescription != null)
                    {
                        String[] items = errorDescription.Split(',');
                        String item = items.FirstOrDefault(x => x.Contains("error_description"));
                        if (item != null)
                        {
                            String[] pair = item.Split('=');
                            if (pair.Length == 2)
                            {
                                String description = pair[1];
                                exception = new BoxException(
                                    String.Format(LocalStrings.BoxErrorMessage1, description));
                                return true;
                            }
                        }
                    }
                }

                exception = new BoxException(String.Format(LocalStrings.BoxErrorMessage1, response.StatusCode));
                return true;
            }

            // A non-empty body has to be a JSON object, since JObject.Parse throws on anything
            // else.
            var responseObject = JObject.Parse(response.Content);
            String type = responseObject.GetPropertyValue("type", String.Empty);
            if (type == "error")
            {
                // A missing or non-integer status is reported as 0.
                int statusCode = responseObject.GetIntValue("status") ?? 0;
                String code = responseObject.GetPropertyValue("code", String.Empty);
                String helpUrl = responseObject.GetPropertyValue("help_url", String.Empty);
                String message = responseObject.GetPropertyValue("message", String.Empty);
                exception = new BoxException(
                    String.Format(LocalStrings.BoxErrorMessage4, statusCode, code, message, helpUrl), statusCode, code, helpUrl);
                return true;
            }

            // Any other JSON body counts as success, whatever the HTTP status.
            exception = null;
            return false;
        }
    }
}
