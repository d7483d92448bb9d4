/*
 * Deletes a remote file or folder by POSTing to the version-prefixed fileops/delete endpoint
 * through the DropboxRequest pipeline. The root folder comes from the DropboxClient, and the path
 * and an optional locale come from this object's properties. RemotePath can be set through the
 * constructor or afterwards, and must be set before Request is called. A non-200 status is turned
 * into an exception whose localized message names the path, status code, description and error
 * text. A 200 response is parsed through ResponseData.ProcessResponse into FileDeletedInfo.
 */
using System;
using System.Net;
using NLog;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Dropbox.Business.Resources;
using RestSharp;

namespace Net.Tortevik.Destination.Dropbox.Business
{
    public class FileDeleteRequest : DropboxRequest<FileDeletedInfo>
    {
        private static Logger Log => LogManager.GetCurrentClassLogger();

        public FileDeleteRequest()
        {
        }

        public FileDeleteRequest(string remotePath) => this.RemotePath = remotePath;

        public string RemotePath
        {
            get;
            set;
        }

        public string Locale
        {
            get;
            set;
        }

        protected override RestRequest CreateRequest(DropboxClient client)
        {
            Log.Debug("CreateRequest: Creating request. Client: \"{0}\"; RemotePath: \"{1}\"", client, RemotePath);
            var request = new RestRequest("{version}/fileops/delete", Method.POST);
            // Root and path are sent as GetOrPost parameters, so they travel as fields rather than
            // URL segments.
            request.AddParameter(ServiceConnection.CreateApiVersionParameter()).AddParameter(client.CreateRootFolderParameter(ParameterType.GetOrPost)).AddParameter("path", RemotePath, ParameterType.GetOrPost);
            var locale = this.Locale;
            // Locale is sent only when it is non-empty, so a null or empty value leaves the
            // parameter out.
            if (!string.IsNullOrEmpty(locale)) request.AddParameter("locale", locale, ParameterType.GetOrPost);
            return request;
        }

        protected override IRestResponse<FileDeletedInfo> Request(DropboxClient client, RestRequest request)
        {
            Log.Debug("Request: Executing request. Client: \"{0}\", Request: \"{1}\"", client, request);
            return client.Client.Execute<FileDeletedInfo>(request);
        }

        protected override DropboxResponse<FileDeletedInfo> CreateResponse(IRestResponse<FileDeletedInfo> response) => new DropboxResponse<FileDeletedInfo>(ResponseData.ProcessResponse<FileDeletedInfo>(response));

        protected override bool CheckResponse(IRestResponse<FileDeletedInfo> response, out Exception error)
        {
            // When RestSharp has no error message, EmptyMessageText takes its place so the format
            // still gets four arguments. Any transport exception is not attached here, only its
            // message text.
            if (response.StatusCode != HttpStatusCode.OK)
                error = new InvalidOperationException(string.Format(LocalStrings.FileDeleteErrorMessage, RemotePath, response.StatusCode, response.StatusDescription, string.IsNullOrEmpty(response.ErrorMessage) ? LocalStrings.EmptyMessageText : response.ErrorMessage));
            else
                error = null;
            return error == null;
        }
    }
}
