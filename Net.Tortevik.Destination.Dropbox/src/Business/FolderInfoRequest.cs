/*
 * Builds and runs a GET against the metadata route to fetch a folder listing, and deserializes the
 * reply as DropboxFolderInfo. The four protected overrides split the work for the DropboxRequest
 * base. CreateRequest fills the route and query parameters from the public properties, and Request
 * executes the request on the client's RestSharp client. CreateResponse stamps the HTTP status
 * onto the body and wraps it, and CheckResponse turns unexpected status codes into an exception.
 * Set the properties before the request is built, because CreateRequest reads them then.
 */
using System;
using System.Globalization;
using System.Net;
using NLog;
using RestSharp;

namespace Net.Tortevik.Destination.Dropbox.Business
{
	public class FolderInfoRequest : DropboxRequest<DropboxFolderInfo>
	{
		public FolderInfoRequest ()
		{ }
		/// <summary>
		/// Sets only RemotePath, so there is no file limit, hash, rev or locale, and IncludeDeleted
		/// is sent as false.
		/// </summary>
		public FolderInfoRequest (string remotePath)
			: this()
		{
			RemotePath = remotePath;
		}

		public string RemotePath { get; set; }
		public int? FileLimit { get; set; }
		public string Hash { get; set; }
		public bool IncludeDeleted { get; set;  }
		public string Rev { get; set; }
		public string Locale { get; set; }

		#region Implementation of DropboxRequest<***>

		protected override RestRequest CreateRequest (DropboxClient client)
		{
			// FileLimit is formatted with the invariant culture, and a missing limit is logged as
			// the text null.
			Log.Debug("{0}. Creating request. Client: \"{1}\"; RemotePath: \"{2}\", FileLimit: \"{3}\", Hash: \"{4}\", IncludeDeleted: \"{5}\"",
				"CreateRequest",
				client, 
				RemotePath,
				FileLimit == null ? "null" : FileLimit.Value.ToString(CultureInfo.InvariantCulture),
				Hash,
				IncludeDeleted);
			RestRequest request = new RestRequest(
				ServiceConnection.MetadataLocation, /* URL resource */
				Method.GET
			);
			// Fills the {version}, {root} and {path} segments of MetadataLocation, and always
			// sends list and include_deleted even when no option is set.
			request
				.AddParameter(ServiceConnection.CreateApiVersionParameter())
				.AddParameter(client.CreateRootFolderParameter(ParameterType.UrlSegment))
				.AddParameter(ServiceConnection.PathParamName, RemotePath, ParameterType.UrlSegment)
				.AddParameter(ServiceConnection.ListParamName, true, ParameterType.GetOrPost)
				.AddParameter(ServiceConnection.IncludeDeletedParamName, IncludeDeleted, ParameterType.GetOrPost);
			// Each optional property is read once into a local, so the value tested is the value
			// added. A null limit or an empty string is left out of the query.
			int? fileLimit = FileLimit;
			if (fileLimit != null)
			{
				request.AddParameter(ServiceConnection.FileLimitParamName, fileLimit.Value, ParameterType.GetOrPost);
			}
			string hash = Hash;
			if (!string.IsNullOrEmpty(hash))
			{
				request.AddParameter(ServiceConnection.HashParamName, hash, ParameterType.GetOrPost);
			}
			string rev = Rev;
			if (!string.IsNullOrEmpty(rev))
			{
				request.AddParameter(ServiceConnection.RevParamName, rev, ParameterType.GetOrPost);
			}
			string locale = Locale;
			if (!string.IsNullOrEmpty(locale))
			{
				request.AddParameter(ServiceConnection.LocaleParamName, locale, ParameterType.GetOrPost);
			}
			return request;
		}

		protected override IRestResponse<DropboxFolderInfo> Request (DropboxClient client, RestRequest request)
		{
			Log.Debug("{0}. Executing the request... Client: \"{1}\"; Request: \"{2}\"", "Request", client, request);
			// RestSharp deserializes the body into DropboxFolderInfo, which must derive from
			// ResponseData for CreateResponse to accept it.
			return client.Client.Execute<DropboxFolderInfo>(request);
		}

		protected override DropboxResponse<DropboxFolderInfo> CreateResponse (IRestResponse<DropboxFolderInfo> response)
		{
			return new DropboxResponse<DropboxFolderInfo>(ResponseData.ProcessResponse(response));
		}

		protected override bool CheckResponse (IRestResponse<DropboxFolderInfo> response, out Exception error)
		{
			Log.Debug("{0}. Response: \"{1}\"; StatusCode: \"{2}\"; StatusDescription: \"{3}\"; ErrorMessage: \"{4}\"; Content: \"{5}\"",
				"CheckResponse",
				response,
				response.StatusCode,
				response.StatusDescription,
				response.ErrorMessage,
				response.Content);
			// OK, NotModified and NotFound all pass, so a 304 or a missing folder raises no error
			// here. A 500, for example, becomes an InvalidOperationException carrying the status,
			// RemotePath and message.
			if (response.StatusCode != HttpStatusCode.OK &&
			    response.StatusCode != HttpStatusCode.NotModified &&
			    response.StatusCode != HttpStatusCode.NotFound)
			{
				// The format expects the status code, then the path, then the message, with the
				// localized unknown text when the message is empty.
				var errorMessage = string.Format(Resources.LocalStrings.FolderGetMetadataErrorMessage
					, response.StatusCode
					, RemotePath
					, string.IsNullOrEmpty(response.ErrorMessage) ? Resources.LocalStrings.EmptyMessageText : response.ErrorMessage);
				error = new InvalidOperationException(errorMessage);
			}
			else
			{
				error = null;
			}
			return error == null;
		}

		#endregion

		private static Logger Log
		{
			// Looked up on every access, and NLog names the logger after the calling class.
			get { return LogManager.GetCurrentClassLogger(); }
		}
	}
}
