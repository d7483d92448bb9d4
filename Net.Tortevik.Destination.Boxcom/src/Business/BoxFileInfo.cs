/*
 * Wraps a Box file record parsed from JSON and holds the static calls that fetch, upload, version
 * and delete files over the Box REST API. Each call builds a RestSharp request with a Bearer
 * header taken from the given AuthToken and runs it on the given client. The response then goes
 * through ResponseChecker.HasError, which either yields an exception to throw or lets the body be
 * parsed into a new BoxFileInfo. UploadFile falls back to UpdateFile when the server answers 409
 * Conflict and names a conflicting file, and DeleteFile can chain into DeleteTrashFile. A static
 * constructor hooks the upload address into WebRequest so that uploads are streamed in chunks.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using NLog;
using Net.Tortevik.Destination.Boxcom.Resources;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Net.Tortevik.Destination.Boxcom.Business
{
    /// <summary>
    /// Adds the trash and purge times to the fields that BoxItemMiniInfo reads from the same JSON.
    /// </summary>
    public class BoxFileInfo : BoxItemMiniInfo
    {
        public BoxFileInfo(String data)
            : this(JObject.Parse(data))
        {
        }

        public BoxFileInfo(JObject data)
            : base(data)
        {
            // Both times are null when the field is absent, empty or unparsable, following
            // JsonExt.GetDateTimeValue.
            TrashedAt = data.GetDateTimeValue("trashed_at");
            PurgedAt = data.GetDateTimeValue("purged_at");
        }

        /// <summary>
        /// Runs once, before the first use of BoxFileInfo, and registers MyRequestCreator
        /// process-wide for every WebRequest whose URI starts with the upload address. The address
        /// is read from the environment only at this moment.
        /// </summary>
        static BoxFileInfo()
        {
            WebRequest.RegisterPrefix(Provider.UploadAddress, new MyRequestCreator());
        }

        internal static BoxFileInfo RequestInstance(RestClient restClient, AuthToken authToken, String id)
        {
            #region Argument Checking

            if (restClient == null)
                throw new ArgumentNullException("restClient");
            if (authToken == null)
                throw new ArgumentNullException("authToken");

            #endregion

            // The id is placed straight into the path, so id 12345 gives files/12345 under the
            // client's base URL.
            var request = new RestRequest(String.Format("files/{0}", id), Method.GET);
            request.AddParameter(
                new Parameter("Authorization", String.Format("Bearer {0}", authToken.AccessToken), ParameterType.HttpHeader));

            IRestResponse response = restClient.Execute(request);
            // A missing file is reported as null, so callers can retry the lookup.
            if (response.StatusCode == HttpStatusCode.NotFound)
                return null;

            // Any other failure becomes an exception here, including a body whose type is error; a
            // normal body is parsed into the result.
            Exception exception;
            if (ResponseChecker.HasError(response, out exception))
                throw exception;

            var result = new BoxFileInfo(response.Content);
            return result;
        }

        internal static BoxFileInfo UploadFile(RestClient restClient, AuthToken authToken, BoxFolderMiniInfo folder, FileInfo localFile)
        {
            // The Log getter asks NLog for a logger on every access, so it is read once here and
            // reused.
            Logger logger = Log;

            // Argument failures are logged before being rethrown unchanged; the other methods here
            // only throw.
            try
            {
                if (restClient == null)
                    throw new ArgumentNullException("restClient");
                if (authToken == null)
                    throw new ArgumentNullException("authToken");
                if (folder == null)
                    throw new ArgumentNullException("folder");
                if (localFile == null)
                    throw new ArgumentNullException("localFile");
            }
            catch (Exception ex)
            {
                logger.ErrorException("UploadFile", ex);
                throw;
            }

            // Only the token's expiry time is logged, not the access token.
            logger.Debug("UploadFile. BaseUrl: \"{0}\"; AccessTokenExpirationUtc: \"{1}\"", restClient.BaseUrl, authToken.AccessTokenExpirationUtc);

            var request = new RestRequest("files/content", Method.POST);

            // filename and parent_id are sent as form fields beside the multipart file part, so
            // the server names the upload after the local file and places it in the given folder.
            request
                .AddParameter(
                    new Parameter("Authorization", String.Format("Bearer {0}", authToken.AccessToken), ParameterType.HttpHeader))
                .AddParameter(
                    new Parameter("filename", localFile.Name, ParameterType.GetOrPost))
                .AddParameter(
                    new Parameter("parent_id", folder.Id, ParameterType.GetOrPost));

            // The file is read from disk by its path when the request is sent; its part is named
            // filename1, while its stored name comes from the filename field.
            request.AddFile("filename1", localFile.FullName);

            IRestResponse response = restClient.Execute(request);

            // On 409 Conflict the body is searched for a conflicting item of type file. If that
            // item has an id, the upload is redone as a new version of that file through
            // UpdateFile, and its result is returned. Any other conflict falls through to the
            // error check below.
            if (response.StatusCode == HttpStatusCode.Conflict)
            {
                var entity = JObject.Parse(response.Content);
                var conflicts = entity.SelectTokens("context_info.conflicts");
                if (conflicts != null)
                {
                    var conflict = conflicts.FirstOrDefault(x => x.SelectToken("type").Value<String>() == "file");
                    if (conflict != null)
                    {
                        var fileToken = conflict.SelectToken("id");
                        if (fileToken != null)
                        {
                            String fileId = fileToken.Value<String>();
                            return UpdateFile(restClient, authToken, fileId, localFile);
                        }
                    }
                }
            }

            Exception exception;
            if (ResponseChecker.HasError(response, out exception))
                throw exception;

            var result = new BoxFileInfo(response.Content);
            return result;
        }

        internal static BoxFileInfo UpdateFile(RestClient restClient, AuthToken authToken, String fileId, FileInfo localFile)
        {
            #region Argument Checking

            if (restClient == null)
                throw new ArgumentNullException("restClient");
            if (authToken == null)
                throw new ArgumentNullException("authToken");

            #endregion

            // Posting to files/{id}/content targets an existing file rather than a folder, so no
            // parent_id is sent.
            var request = new RestRequest(String.Format("files/{0}/content", fileId), Method.POST);

            request
                .AddParameter(
                    new Parameter("Authorization", String.Format("Bearer {0}", authToken.AccessToken), ParameterType.HttpHeader))
                .AddParameter(
                    new Parameter("filename", localFile.Name, ParameterType.GetOrPost));

            request.AddFile("filename1", localFile.FullName);

            IRestResponse response = restClient.Execute(request);

            Exception exception;
            if (ResponseChecker.HasError(response, out exception))
                throw exception;

            var result = new BoxFileInfo(response.Content);
            return result;
        }

        /// <summary>
        /// Deleting moves the file to the trash. When permanently is true, the trashed copy is then
        /// removed through DeleteTrashFile, which runs only after this first call has answered 204.
        /// </summary>
        internal static void DeleteFile(RestClient restClient, AuthToken authToken, String fileId, Boolean permanently)
        {
            #region Argument Checking

            if (restClient == null)
                throw new ArgumentNullException("restClient");
            if (authToken == null)
                throw new ArgumentNullException("authToken");

            #endregion

            var request = new RestRequest(String.Format("files/{0}", fileId), Method.DELETE);
            request.AddParameter(
                new Parameter("Authorization", String.Format("Bearer {0}", authToken.AccessToken), ParameterType.HttpHeader));

            IRestResponse response = restClient.Execute(request);

            // Only 204 No Content counts as success. Any other status throws: the checker's
            // exception when it finds one, otherwise an InvalidOperationException with the status
            // and the RestSharp error message.
            if (response.StatusCode != HttpStatusCode.NoContent)
            {
                Exception exception;
                if (ResponseChecker.HasError(response, out exception))
                    throw exception;

                throw new InvalidOperationException(String.Format("\"{0}\": {1}", response.StatusCode, response.ErrorMessage));
            }

            if (permanently)
                DeleteTrashFile(restClient, authToken, fileId);
        }

        internal static void DeleteTrashFile(RestClient restClient, AuthToken authToken, String fileId)
        {
            #region Argument Checking

            if (restClient == null)
                throw new ArgumentNullException("restClient");
            if (authToken == null)
                throw new ArgumentNullException("authToken");

            #endregion

            var request = new RestRequest(String.Format("files/{0}/trash", fileId), Method.DELETE);
            request.AddParameter(
                new Parameter("Authorization", String.Format("Bearer {0}", authToken.AccessToken), ParameterType.HttpHeader));

            IRestResponse response = restClient.Execute(request);

            // Same success rule as DeleteFile: anything but 204 throws.
            if (response.StatusCode != HttpStatusCode.NoContent)
            {
                Exception exception;
                if (ResponseChecker.HasError(response, out exception))
                    throw exception;

                throw new InvalidOperationException(String.Format("\"{0}\": {1}", response.StatusCode, response.ErrorMessage));
            }
        }

        public DateTime? TrashedAt { get; private set; }

        public DateTime? PurgedAt { get; private set; }

        #region Auxiliary

        private static Logger Log
        {
            get { return LogManager.GetCurrentClassLogger(); }
        }

        /// <summary>
        /// Builds the WebRequest objects for upload URIs with write buffering off and chunked
        /// transfer on, so a large file is streamed rather than held in memory before sending.
        /// </summary>
        private class MyRequestCreator : IWebRequestCreate
        {
            /// <summary>
            /// Read once, when this class is first used, from the same address the prefix was
            /// registered with.
            /// </summary>
            private static readonly String RealScheme = new Uri(Provider.UploadAddress).Scheme;

            public WebRequest Create(Uri uri)
            {
                var uriBuilder = new UriBuilder(uri)
                {
                    Scheme = RealScheme,
                };

                // CreateDefault picks a creator by scheme alone, so the prefix registration for
                // the upload address is not matched again and Create does not call itself.
                WebRequest request = WebRequest.CreateDefault(uriBuilder.Uri);
                Configure(request);

                return request;
            }

            private void Configure(WebRequest request)
            {
                var httpRequest = request as HttpWebRequest;
                // Requests that are not HTTP are returned without changes.
                if (httpRequest == null)
                    return;

                httpRequest.AllowWriteStreamBuffering = false;
                httpRequest.SendChunked = true;
            }
        }

        #endregion
    }
}
