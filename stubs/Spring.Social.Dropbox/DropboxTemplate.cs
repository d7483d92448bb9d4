// Replacement for Spring.Social.Dropbox's client and provider (Spring.Social.Dropbox.Api.Impl,
// Spring.Social.Dropbox.Connect): the members the Dropbox destination calls, as OAuth 1 signed requests
// to API v1; DROPBOX_API_URI and DROPBOX_WWW_URI, when set, replace the service's addresses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Spring.Http;
using Spring.Http.Client;
using Spring.Json;
using Spring.Rest.Client;
using Spring.Social.Dropbox.Api;
using Spring.Social.OAuth1;

namespace Spring.Social.Dropbox.Api.Impl
{
    public class DropboxTemplate : AbstractOAuth1ApiBinding, IDropbox
    {
        /// <summary>
        /// Always the full Dropbox root: the accessLevel argument is ignored, while
        /// Spring.Social.Dropbox uses "sandbox" for app-folder access.
        /// </summary>
        private const string Root = "dropbox";

        public DropboxTemplate(string consumerKey, string consumerSecret, string accessToken, string accessTokenSecret, AccessLevel accessLevel)
            : base(consumerKey, consumerSecret, accessToken, accessTokenSecret)
        {
        }

        internal static string ApiUri
        {
            get { return Environment.GetEnvironmentVariable("DROPBOX_API_URI") ?? "https://api.dropbox.com"; }
        }

        public IRestOperations RestOperations
        {
            get { return RestTemplate; }
        }

        public DropboxProfile GetUserProfile()
        {
            var json = Call("account/info", HttpMethod.GET, null);
            // Only DisplayName is filled; Spring.Social.Dropbox also reads the user ID, email,
            // country and quotas from account/info.
            return new DropboxProfile {DisplayName = json.GetValue<string>("display_name")};
        }

        public Entry CreateFolder(string path)
        {
            return ToEntry(Call("fileops/create_folder", HttpMethod.POST, new Form {{"root", Root}, {"path", path}}));
        }

        public Entry Delete(string path)
        {
            return ToEntry(Call("fileops/delete", HttpMethod.POST, new Form {{"root", Root}, {"path", path}}));
        }

        public Entry GetMetadata(string path)
        {
            return ToEntry(Call("metadata/" + Root + "/" + EncodePath(path), HttpMethod.GET, null));
        }

        public IList<Entry> Search(string path, string query)
        {
            return Call("search/" + Root + "/" + EncodePath(path), HttpMethod.POST, new Form {{"query", query}})
                .GetValues().Select(ToEntry).ToList();
        }

        private JsonValue Call(string resource, HttpMethod method, Form form)
        {
            return RestTemplate.Execute(ApiUri + "/1/" + resource, method, form, new JsonExtractor());
        }

        private static string EncodePath(string path)
        {
            return string.Join("/", (path ?? string.Empty).Split('/').Select(Uri.EscapeDataString));
        }

        private static Entry ToEntry(JsonValue json)
        {
            var modified = json.GetValue<string>("modified");
            return new Entry
                {
                    Bytes = json.GetValue<long>("bytes"),
                    IsDirectory = json.GetValue<bool>("is_dir"),
                    Path = json.GetValue<string>("path"),
                    ModifiedDate = modified == null ? (DateTime?)null
                        : DateTime.ParseExact(modified, "ddd, dd MMM yyyy HH:mm:ss zzz", CultureInfo.InvariantCulture,
                                              DateTimeStyles.AdjustToUniversal),
                    Contents = json.GetValues("contents").Select(ToEntry).ToList()
                };
        }

        /// <summary>A form body of a POST.</summary>
        private class Form : Dictionary<string, string>, IRequestCallback
        {
            public void DoWithRequest(IClientHttpRequest request)
            {
                request.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                request.Body = Encoding.UTF8.GetBytes(string.Join("&",
                    this.Select(x => HttpUtility.UrlEncode(x.Key) + "=" + HttpUtility.UrlEncode(x.Value ?? string.Empty))));
            }
        }

        /// <summary>Reads a JSON answer; an error status raises DropboxApiException with the "error" it gave.</summary>
        private class JsonExtractor : IResponseExtractor<JsonValue>
        {
            public JsonValue ExtractData(IClientHttpResponse response)
            {
                string body;
                using (var reader = new StreamReader(response.Body))
                {
                    body = reader.ReadToEnd();
                }
                if ((int)response.StatusCode >= 400)
                {
                    string error;
                    try
                    {
                        error = JsonValue.Parse(body).GetValue<string>("error");
                    }
                    catch (Exception)
                    {
                        error = body;
                    }
                    throw new DropboxApiException(error, string.Format("{0} {1}: {2}", (int)response.StatusCode,
                        response.StatusDescription, error));
                }
                return JsonValue.Parse(body);
            }
        }
    }
}

namespace Spring.Social.Dropbox.Connect
{
    using Spring.Social.Dropbox.Api.Impl;

    /// <summary>The app's sign-in (request token, authorize page, access token) and its API clients.</summary>
    public class DropboxServiceProvider
    {
        private readonly string _consumerKey;
        private readonly string _consumerSecret;
        private readonly AccessLevel _accessLevel;

        public DropboxServiceProvider(string consumerKey, string consumerSecret, AccessLevel accessLevel)
        {
            _consumerKey = consumerKey;
            _consumerSecret = consumerSecret;
            _accessLevel = accessLevel;
            OAuthOperations = new OAuth1Template(consumerKey, consumerSecret, DropboxTemplate.ApiUri + "/1/oauth/request_token",
                (Environment.GetEnvironmentVariable("DROPBOX_WWW_URI") ?? "https://www.dropbox.com") + "/1/oauth/authorize",
                DropboxTemplate.ApiUri + "/1/oauth/access_token");
        }

        public IOAuth1Operations OAuthOperations { get; private set; }

        public IDropbox GetApi(string accessToken, string secret)
        {
            return new DropboxTemplate(_consumerKey, _consumerSecret, accessToken, secret, _accessLevel);
        }
    }
}
