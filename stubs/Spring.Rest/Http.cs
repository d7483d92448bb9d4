// Replacement for Spring.Rest's HTTP types (Spring.Http, Spring.Http.Client): the members the Dropbox
// destination and the other Spring replacements call; requests go out through HttpWebRequest.
using System;
using System.IO;
using System.Net;

namespace Spring.Http
{
    /// <summary>
    /// Only GET and POST exist here; Spring's HttpMethod also has PUT, DELETE and others.
    /// </summary>
    public enum HttpMethod
    {
        GET,
        POST
    }

    public interface IClientHttpResponse : IDisposable
    {
        HttpStatusCode StatusCode { get; }

        string StatusDescription { get; }

        Stream Body { get; }
    }
}

namespace Spring.Http.Client
{
    using Spring.Http;

    public interface IClientHttpRequest
    {
        HttpMethod Method { get; }

        Uri Uri { get; }

        WebHeaderCollection Headers { get; }

        /// <summary>The body sent, with its Content-Type in Headers; null sends none.</summary>
        byte[] Body { get; set; }
    }

    /// <summary>Called on each request before it is sent (signing).</summary>
    public interface IClientHttpRequestBeforeInterceptor
    {
        void BeforeExecute(IClientHttpRequest request);
    }

    public class WebClientHttpRequestFactory
    {
        /// <summary>Milliseconds; 0 keeps HttpWebRequest's default.</summary>
        public int Timeout { get; set; }

        public bool Expect100Continue { get; set; }

        public IClientHttpRequest CreateRequest(Uri uri, HttpMethod method)
        {
            return new WebClientHttpRequest(this, uri, method);
        }

        internal IClientHttpResponse Execute(WebClientHttpRequest request)
        {
            var webRequest = (HttpWebRequest)WebRequest.Create(request.Uri);
            webRequest.Method = request.Method.ToString();
            if (Timeout > 0)
            {
                webRequest.Timeout = Timeout;
            }
            webRequest.ServicePoint.Expect100Continue = Expect100Continue;
            foreach (string name in request.Headers)
            {
                if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    webRequest.ContentType = request.Headers[name];
                }
                else
                {
                    webRequest.Headers[name] = request.Headers[name];
                }
            }
            if (request.Body != null || request.Method == HttpMethod.POST)
            {
                var body = request.Body ?? new byte[0];
                webRequest.ContentLength = body.Length;
                using (var stream = webRequest.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)webRequest.GetResponse();
            }
            catch (WebException e) when (e.Response is HttpWebResponse)
            {
                // an error status is an answer too: the caller reads it
                response = (HttpWebResponse)e.Response;
            }
            return new WebClientHttpResponse(response);
        }
    }

    internal class WebClientHttpRequest : IClientHttpRequest
    {
        private readonly WebClientHttpRequestFactory _factory;

        public WebClientHttpRequest(WebClientHttpRequestFactory factory, Uri uri, HttpMethod method)
        {
            _factory = factory;
            Uri = uri;
            Method = method;
            Headers = new WebHeaderCollection();
        }

        public HttpMethod Method { get; private set; }

        public Uri Uri { get; private set; }

        public WebHeaderCollection Headers { get; private set; }

        public byte[] Body { get; set; }

        public IClientHttpResponse Execute()
        {
            return _factory.Execute(this);
        }
    }

    internal class WebClientHttpResponse : IClientHttpResponse
    {
        private readonly HttpWebResponse _response;

        public WebClientHttpResponse(HttpWebResponse response)
        {
            _response = response;
        }

        public HttpStatusCode StatusCode { get { return _response.StatusCode; } }

        public string StatusDescription { get { return _response.StatusDescription; } }

        public Stream Body { get { return _response.GetResponseStream(); } }

        public void Dispose()
        {
            _response.Close();
        }
    }
}
