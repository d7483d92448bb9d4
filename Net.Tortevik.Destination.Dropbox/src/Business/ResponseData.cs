/*
 * Base for deserialized replies, carrying the error fields and the HTTP status.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net;
using RestSharp;

namespace Net.Tortevik.Destination.Dropbox.Business
{
	public class ResponseData
	{
		public string Error { get; set; }
		public string ErrorDescription { get; set; }
		public HttpStatusCode StatusCode { get; set; }

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "We guarantee that the response is not null")]
		public static T ProcessResponse<T>(IRestResponse<T> response) where T : ResponseData
		{
			// A null body is returned as null, so the status is dropped when there is no data.
			T data = response.Data;
			if (data != null)
			{
				data.StatusCode = response.StatusCode;
			}
			return data;
		}
	}
}
