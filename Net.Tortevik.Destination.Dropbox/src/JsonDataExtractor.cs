/*
 * Turns a Spring REST response into an object of type T by reading its body as text and passing it
 * to the RestSharp JSON deserializer. Any status other than 200 OK is raised as an
 * InvalidOperationException that carries the status description.
 */
using System;
using System.IO;
using System.Net;
using RestSharp;
using RestSharp.Serialization.Json;
using Spring.Http;
using Spring.Http.Client;
using Spring.Rest.Client;

namespace Net.Tortevik.Destination.Dropbox
{
    public class JsonDataExtractor<T> : IResponseExtractor<T> where T: class
    {
        #region Overriden methods

        /// <summary>
        /// Extracts objects from <see cref="IClientHttpResponse"/> object instance.
        /// </summary>
        /// <param name="response">
        /// Message containg the JSON response body
        /// </param>
        /// <returns>
        /// Typed object.
        /// </returns>
        public T ExtractData(IClientHttpResponse response)
        {
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new InvalidOperationException(response.StatusDescription);
            }
            var jsonContent = string.Empty;
            // Disposing the reader also disposes the response body stream.
            using (var reader = new StreamReader(response.Body))
            {
                jsonContent = reader.ReadToEnd();
            }
            var des = new JsonDeserializer();
            // The body is wrapped in a RestResponse only because the RestSharp deserializer takes
            // one.
            var resp = new RestResponse<T>
            {
                Content = jsonContent,
                StatusCode = response.StatusCode,
                StatusDescription = response.StatusDescription
            };
            return des.Deserialize<T>(resp);
        }

        #endregion
    }
}
