/*
 * Holds the service hosts, the API version, the route templates and the parameter names used to
 * build RestSharp requests. Its helpers turn the version and the root folder into request
 * parameters.
 */
using RestSharp;
using System;

namespace Net.Tortevik.Destination.Dropbox.Business
{
	static class ServiceConnection
	{
		internal const string ApiLocation = "https://api.dropbox.com"; /* version/foldername/filepath */
		internal const string ApiContentLocation = "https://api-content.dropbox.com";
		/// <summary>
		/// Filled into each route's {version} placeholder by CreateApiVersionParameter.
		/// </summary>
		internal const int ApiVersion = 1;

		/// <summary>
		/// Each placeholder in braces is a RestSharp URL segment whose name matches a ParamName
		/// constant below.
		/// </summary>
		internal const string AuthLocation = "{version}/oauth2/authorize";
		internal const string TokenLocation = "{version}/oauth2/token";
		internal const string DisableToken = "{version}/disable_access_token";
		internal const string AccountInfoLocation = "{version}/account/info";
		internal const string GetFileLocation = "{version}/files/{root}/{path}";
		/// <summary>
		/// Creating and continuing a chunked upload use the same route.
		/// </summary>
		internal const string ChunkedUploadCreateLocation = "{version}/chunked_upload";
		internal const string ChunkedUploadContinueLocation = "{version}/chunked_upload";
		internal const string CommitChunkedUploadLocation = "{version}/commit_chunked_upload/{root}/{path}";
		internal const string MetadataLocation = "{version}/metadata/{root}/{path}";
		internal const string CreateFolderLocation = "{version}/fileops/create_folder";
		internal const string DeleteFileLocation = "{version}/fileops/delete";
		internal const string SearchLocation = "{version}/search/{root}/{path}";

		internal const string ApiVersionParamName = "version";
		internal const string LocaleParamName = "locale";
		internal const string RevParamName = "rev";
		internal const string RootFolderParamName = "root";
		internal const string PathParamName = "path";
		internal const string UploadIdParamName = "upload_id";
		internal const string OffsetParamName = "offset";
		internal const string ListParamName = "list";
		internal const string FileLimitParamName = "file_limit";
		internal const string HashParamName = "hash";
		internal const string IncludeDeletedParamName = "include_deleted";
		internal const string QueryParamName = "query";

		#region Methods

		internal static Parameter CreateApiVersionParameter()
		{
			// For example, MetadataLocation becomes 1/metadata/{root}/{path} once this segment is
			// applied.
			return new Parameter(ApiVersionParamName, ApiVersion, ParameterType.UrlSegment);
		}

		internal static string GetRootFolderName(RootFolder rootFolder)
		{
			switch (rootFolder)
			{
				case RootFolder.Sandbox:
					return "sandbox";

				case RootFolder.Dropbox:
					return "dropbox";

				// A value outside the enum, such as a cast integer, yields an empty root segment
				// rather than an exception.
				default:
					return string.Empty;
			}
		}

		#endregion

		public static DateTime Api1ClosedAt
		{
			// Built anew on each read, at midnight with an unspecified DateTimeKind.
			get { return new DateTime(2017, 6, 28); }
		}
	}
}
