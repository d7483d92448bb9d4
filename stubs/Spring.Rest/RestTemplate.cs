// Replacement for Spring.Rest's client (Spring.Rest.Client): the members the Dropbox destination and the
// other Spring replacements call. Every answer, error statuses included, goes to the response extractor.
using System;
using System.Collections.Generic;
using Spring.Http;
using Spring.Http.Client;

namespace Spring.Rest.Client
{
    public interface IRequestCallback
    {
        void DoWithRequest(IClientHttpRequest request);
    }

    public interface IResponseExtractor<out T> where T : class
    {
        T ExtractData(IClientHttpResponse response);
    }

    public interface IRestOperations
    {
        T Execute<T>(string url, HttpMethod method, IRequestCallback requestCallback, IResponseExtractor<T> responseExtractor) where T : class;
    }

    public class RestTemplate : IRestOperations
    {
        public RestTemplate()
        {
            RequestFactory = new WebClientHttpRequestFactory();
            RequestInterceptors = new List<IClientHttpRequestBeforeInterceptor>();
        }

        /// <summary>
        /// Typed as the concrete factory rather than Spring's IClientHttpRequestFactory interface,
        /// so no other factory can be set.
        /// </summary>
        public WebClientHttpRequestFactory RequestFactory { get; set; }

        public IList<IClientHttpRequestBeforeInterceptor> RequestInterceptors { get; private set; }

        public T Execute<T>(string url, HttpMethod method, IRequestCallback requestCallback, IResponseExtractor<T> responseExtractor) where T : class
        {
            var request = (WebClientHttpRequest)RequestFactory.CreateRequest(new Uri(url), method);
            if (requestCallback != null)
            {
                requestCallback.DoWithRequest(request);
            }
            foreach (var interceptor in RequestInterceptors)
            {
                interceptor.BeforeExecute(request);
            }
            using (var response = request.Execute())
            {
                return responseExtractor == null ? null : responseExtractor.ExtractData(response);
            }
        }
    }
}
