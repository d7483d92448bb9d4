/*
 * Revokes the current access token by POSTing to the version-prefixed disable_access_token
 * endpoint. It runs through the DropboxRequest pipeline, which calls CreateRequest, then Request,
 * then CheckResponse and finally CreateResponse. The request carries only the API version segment,
 * and the bearer token is added by the client's authenticator.
 */
using System;
using System.Net;
using NLog;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Dropbox.Business.Resources;
using RestSharp;

namespace Net.Tortevik.Destination.Dropbox.Business
{
    public class DisableTokenRequest : DropboxRequest<ResponseData>
    {
        private static Logger Log => LogManager.GetCurrentClassLogger();

        protected override RestRequest CreateRequest(DropboxClient client)
        {
            Log.Debug("CreateRequest: Creating request");
            var request = new RestRequest("{version}/disable_access_token", Method.POST);
            request.AddParameter(ServiceConnection.CreateApiVersionParameter());
            return request;
        }

        protected override IRestResponse<ResponseData> Request(DropboxClient client, RestRequest request)
        {
            Log.Debug("Request: Executing request. Client: \"{0}\", Request: \"{1}\"", client, request);
            return client.Client.Execute<ResponseData>(request);
        }

        /// <summary>
        /// The parsed body goes through ResponseData.ProcessResponse, so that method's handling of
        /// the raw response applies here as well.
        /// </summary>
        protected override DropboxResponse<ResponseData> CreateResponse(IRestResponse<ResponseData> response) => new DropboxResponse<ResponseData>(ResponseData.ProcessResponse<ResponseData>(response));

        protected override bool CheckResponse(IRestResponse<ResponseData> response, out Exception error)
        {
            // Any status other than 200 is a failure. The transport exception is used if there is
            // one, otherwise the error message, otherwise the status description, so a failed
            // check always yields an exception for the base class to throw.
            if (response.StatusCode != HttpStatusCode.OK)
                error = response.ErrorException ?? new InvalidOperationException(response.ErrorMessage ?? response.StatusDescription);
            else
                error = null;
            return error == null;
        }
    }
}
