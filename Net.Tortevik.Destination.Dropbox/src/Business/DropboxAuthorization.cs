/*
 * Runs the OAuth 2 authorization steps. GetAuthorizationUri builds the authorize URL the user is
 * sent to, and ConfirmAuthorizationCode exchanges the returned code for a TokenInfo at the token
 * endpoint. The single-argument overload fills in the grant type, app key, secret and redirect URI
 * from AppData, and the full overload lets the caller pass its own values. The RestClient used for
 * the exchange has no authenticator and is created on first use; the internal setter can replace
 * it.
 */
using System;
using System.Globalization;
using RestSharp;

namespace Net.Tortevik.Destination.Dropbox.Business
{
    public class DropboxAuthorization
    {
        private volatile RestClient _client;
        private readonly object _syncRoot;

        public DropboxAuthorization() => _syncRoot = new object();

        internal RestClient Client
        {
            get
            {
                // Double-checked lock: the volatile field lets concurrent callers share one client
                // instead of each building its own.
                if (_client == null)
                    lock (_syncRoot)
                        if (_client == null)
                        {
                            _client = new RestClient("https://api.dropbox.com");
                        }
                return _client;
            }
            set => _client = value;
        }

        public static Uri GetAuthorizationUri(AuthResponseType responseType, string state)
        {
            // The version is substituted by hand here, because this URI is built directly rather
            // than sent through RestSharp. With an ApiVersion of 1 the path becomes
            // 1/oauth2/authorize.
            var method = "{version}/oauth2/authorize".Replace("{version}", ServiceConnection.ApiVersion.ToString(CultureInfo.InvariantCulture));
            var uri = new UriBuilder($"https://api.dropbox.com/{method}")
            {
                Query = $"response_type={GetResponseTypeString(responseType)}&client_id={AppData.GetAppKey()}&redirect_uri={Uri.EscapeDataString(AppData.GetRedirectUri())}&state={Uri.EscapeDataString(state)}",
            };
            return uri.Uri;
        }

        public TokenInfo ConfirmAuthorizationCode(string code, string grantType, string clientId, string clientSecret, string redirectUri)
        {
            var client = this.Client;
            var request = new RestRequest("{version}/oauth2/token", Method.POST)
            {
                RequestFormat = DataFormat.Json,
            };
            // The version parameter fills the {version} segment of the resource path; the code and
            // credentials are added as default parameters.
            request.AddParameter(ServiceConnection.CreateApiVersionParameter()).AddParameter("code", code).AddParameter("grant_type", grantType).AddParameter("client_id", clientId).AddParameter("client_secret", clientSecret).AddParameter("redirect_uri", redirectUri);
            var response = client.Execute<TokenInfo>(request);
            // The raw response is handed to ResponseData.ProcessResponse to produce the TokenInfo,
            // so errors surface however that method handles them.
            return ResponseData.ProcessResponse<TokenInfo>(response);
        }

        public TokenInfo ConfirmAuthorizationCode(string code)
        {
            var clientId = AppData.GetAppKey();
            var clientSecret = AppData.GetAppSecret();
            var redirectUri = AppData.GetRedirectUri();
            return ConfirmAuthorizationCode(code, "authorization_code", clientId, clientSecret, redirectUri);
        }

        private static string GetResponseTypeString(AuthResponseType responseType)
        {
            switch (responseType)
            {
                case AuthResponseType.Token: return "token";
                case AuthResponseType.Code : return "code";
                default                    : return string.Empty;
            }
        }
    }
}
