/*
 * Defines the fixed sequence every Dropbox call follows: build the request, execute it, check the
 * raw response, then wrap the parsed data. Subclasses supply the four steps, and the public
 * Request method drives them in that order. Any failure is rethrown unchanged, or wrapped as a
 * DestinationException once the API cutoff time has passed.
 */
using System;
using NLog;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Dropbox.Business.Resources;
using RestSharp;

namespace Net.Tortevik.Destination.Dropbox.Business
{
    public abstract class DropboxRequest<T>
    {
        protected abstract RestRequest CreateRequest(DropboxClient client);

        protected abstract IRestResponse<T> Request(DropboxClient client, RestRequest request);

        protected abstract DropboxResponse<T> CreateResponse(IRestResponse<T> response);

        protected abstract bool CheckResponse(IRestResponse<T> response, out Exception error);

        public virtual DropboxResponse<T> Request(DropboxClient client)
        {
            DropboxResponse<T> rv;
            try
            {
                var request                       = CreateRequest(client);
                // JSON format is forced after the subclass builds the request, so every subclass
                // gets it without setting it itself.
                request.RequestFormat             = DataFormat.Json;
                // Overwriting the content type makes RestSharp choose its JSON deserializer
                // whatever header the server sends.
                request.OnBeforeDeserialization  += restResponse => restResponse.ContentType = "application/json";
                var                  response     = Request(client, request);
                // A failed check becomes an exception here, so the catch below treats check
                // failures and transport errors alike.
                if (!CheckResponse(response, out var checkError)) throw checkError;
                rv = CreateResponse(response);
            }
            catch (Exception error)
            {
                // From ServiceConnection.Api1ClosedAt onward, every failure, including a failed
                // check, is reported as a DestinationException with code 512 and the original
                // error as inner exception. Before that time the error is rethrown with its stack
                // intact.
                if (DateTime.UtcNow >= ServiceConnection.Api1ClosedAt)
                    throw new DestinationException(512, LocalStrings.DropboxApi1ClosedErrorMessage, error, false);
                throw;
            }
            return rv;
        }
    }
}
