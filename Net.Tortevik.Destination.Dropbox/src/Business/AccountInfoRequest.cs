using System;
using System.Net;
using NLog;
using Net.Tortevik.Destination.Dropbox.Business.Resources;
using RestSharp;

namespace Net.Tortevik.Destination.Dropbox.Business
{
    /// <summary>
    /// Reads the account's details, its quota among them; the request carries no body beyond the API
    /// version segment.
    /// </summary>
    public class AccountInfoRequest : DropboxRequest<AccountInfo>
    {
        private static Logger Log => LogManager.GetCurrentClassLogger();

        protected override RestRequest CreateRequest(DropboxClient client)
        {
            Log.Debug("CreateRequest: Creating request. Client: \"{0}\"", client);
            var request = new RestRequest(ServiceConnection.AccountInfoLocation, Method.GET);
            request.AddParameter(ServiceConnection.CreateApiVersionParameter());
            return request;
        }

        protected override IRestResponse<AccountInfo> Request(DropboxClient client, RestRequest request)
        {
            Log.Debug("Request: Executing request. Client: \"{0}\", Request: \"{1}\"", client, request);
            return client.Client.Execute<AccountInfo>(request);
        }

        protected override DropboxResponse<AccountInfo> CreateResponse(IRestResponse<AccountInfo> response) => new DropboxResponse<AccountInfo>(ResponseData.ProcessResponse<AccountInfo>(response));

        /// <summary>
        /// Any status other than 200 is a failure, reported with the status and the error message.
        /// </summary>
        protected override bool CheckResponse(IRestResponse<AccountInfo> response, out Exception error)
        {
            if (response.StatusCode != HttpStatusCode.OK)
                error = new InvalidOperationException(string.Format(LocalStrings.AccountInfoGetErrorMessage, response.StatusCode,
                    string.IsNullOrEmpty(response.ErrorMessage) ? LocalStrings.EmptyMessageText : response.ErrorMessage));
            else
                error = null;
            return error == null;
        }
    }
}
