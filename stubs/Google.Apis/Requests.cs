// Stand-in for the old Google API client core: requests sent over HTTP with JSON bodies, and the exception
// that carries a refused request's status.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Google.Apis.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Google
{
    /// <summary>
    /// A request the server answered with an error status.
    /// </summary>
    public class GoogleApiRequestException : Exception
    {
        /// <summary>
        /// Only the message and status are kept; the library's exception also carries the parsed
        /// error (its Error property), which does not exist here.
        /// </summary>
        public GoogleApiRequestException(string message, HttpStatusCode httpStatusCode)
            : base(message)
        {
            HttpStatusCode = httpStatusCode;
        }

        public HttpStatusCode HttpStatusCode { get; private set; }
    }
}

namespace Google.Apis.Requests
{
    /// <summary>
    /// Sends requests; an error status becomes a GoogleApiRequestException with the server's message.
    /// </summary>
    public static class Http
    {
        public static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                DateParseHandling = DateParseHandling.None
            };

        public static HttpWebRequest Create(string method, string uri, BaseClientService service)
        {
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = method;
            request.AllowAutoRedirect = false;
            if (service != null)
            {
                service.Authenticator.ApplyAuthenticationToRequest(request);
            }
            return request;
        }

        public static HttpWebResponse Send(HttpWebRequest request, string contentType, byte[] body, int count)
        {
            if (body != null)
            {
                request.ContentType = contentType;
                request.ContentLength = count;
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, count);
                }
            }
            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e)
            {
                var response = e.Response as HttpWebResponse;
                if (response == null)
                {
                    throw;
                }
                using (response)
                {
                    throw new GoogleApiRequestException(ErrorMessage(ReadText(response)), response.StatusCode);
                }
            }
        }

        public static string ReadText(WebResponse response)
        {
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        public static T FromJson<T>(string text)
        {
            return typeof (T) == typeof (string) ? (T)(object)text : JsonConvert.DeserializeObject<T>(text, JsonSettings);
        }

        public static byte[] ToJson(object body)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body, JsonSettings));
        }

        /// <summary>
        /// "message [code]" from {"error": {"code", "message"}}, or the OAuth form {"error", "error_description"}.
        /// </summary>
        private static string ErrorMessage(string text)
        {
            JObject json;
            try
            {
                json = JObject.Parse(text);
            }
            catch (JsonException)
            {
                return text;
            }
            var error = json["error"];
            if (error is JObject)
            {
                return string.Format("{0} [{1}]", error["message"], error["code"]);
            }
            return json["error_description"] != null ? string.Format("{0}: {1}", error, json["error_description"]) : (string)error;
        }
    }

    /// <summary>
    /// A request of a service: its method, path, query parameters and JSON body.
    /// </summary>
    public abstract class ClientServiceRequest<TResponse>
    {
        private readonly BaseClientService _service;
        private readonly string _method;
        private readonly string _path;

        protected ClientServiceRequest(BaseClientService service, string method, string path)
        {
            _service = service;
            _method = method;
            _path = path;
        }

        protected virtual object Body
        {
            get { return null; }
        }

        protected virtual void AddParameters(IDictionary<string, string> parameters)
        { }

        public TResponse Fetch()
        {
            var parameters = new Dictionary<string, string>();
            AddParameters(parameters);
            var query = string.Join("&", parameters.Where(x => x.Value != null)
                .Select(x => x.Key + "=" + Uri.EscapeDataString(x.Value)));
            var request = Http.Create(_method, _service.BaseUri + _path + (query.Length > 0 ? "?" + query : ""), _service);
            var body = Body != null ? Http.ToJson(Body) : null;
            using (var response = Http.Send(request, "application/json; charset=UTF-8", body, body != null ? body.Length : 0))
            {
                return Http.FromJson<TResponse>(Http.ReadText(response));
            }
        }
    }
}
