/*
 * Holds an OAuth token set for either the Live or the Graph API and renews it. The JObject
 * constructor turns a token-endpoint reply into an instance, or throws when the reply carries an
 * error field. RequestRefresh posts the stored refresh token to the endpoint that matches the
 * token's API and checks the reply through ResponseChecker. It then feeds the reply body back into
 * that constructor, keeping the same API type. An environment variable can replace each endpoint's
 * base URL.
 */
using System;
using System.Security.Authentication;
using Net.Tortevik.Destination.SkyDrive.Controls.Graph;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Net.Tortevik.Destination.SkyDrive.Business
{
    public class AuthInfo
    {
        internal const string LiveOAuthUrl = "https://login.live.com";

        public AuthInfo() { }

        /// <summary>
        /// An "error" field in the token reply is thrown as an AuthenticationException instead of
        /// building the token.
        /// </summary>
        public AuthInfo(JObject data, OneDriveApiType oneDriveApiType)
        {
            var error = data.Value<string>("error");
            if (!string.IsNullOrEmpty(error))
            {
                // For example, {"error":"invalid_grant","error_description":"expired"} throws
                // "invalid_grant: expired".
                throw new AuthenticationException(string.Format("{0}: {1}", error, data.Value<string>("error_description")));
            }
            // The expiry is counted from the time of parsing; without expires_in it is one hour.
            var issueDateUtc = DateTime.UtcNow;
            // A missing string field becomes an empty string, never null.
            AccessToken = data.Value<string>("access_token") ?? string.Empty;
            RefreshToken = data.Value<string>("refresh_token") ?? string.Empty;
            AuthenticationToken = data.Value<string>("authentication_token") ?? string.Empty;
            TokenType = data.Value<string>("token_type") ?? string.Empty;
            AccessTokenIssueDateUtc = issueDateUtc;
            // For example, expires_in 1800 read at time t gives an expiry of t plus 30 minutes.
            AccessTokenExpirationUtc = issueDateUtc.AddSeconds(data.Value<int?>("expires_in") ?? 3600);
            OneDriveApiType = oneDriveApiType;
        }

        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }

        public string AuthenticationToken { get; set; }

        public string TokenType { get; set; }

        public DateTime AccessTokenIssueDateUtc { get; set; }

        public DateTime AccessTokenExpirationUtc { get; set; }

        public OneDriveApiType OneDriveApiType { get; set; }

        /// <summary>
        /// Exchanges the refresh token for a new token pair at the token endpoint of the token's API.
        /// Any error the response checker reports is thrown.
        /// </summary>
        internal static AuthInfo RequestRefresh(AuthInfo authInfo)
        {
            // Only Live selects the Live endpoint; every other value goes to the Graph endpoint.
            var isLive = authInfo.OneDriveApiType == OneDriveApiType.Live;
            // A set environment variable takes the place of the default login base URL.
            var restClient = new RestClient(isLive
                                                ? Environment.GetEnvironmentVariable("SKYDRIVE_LIVE_LOGIN_URI") ?? LiveOAuthUrl
                                                : Environment.GetEnvironmentVariable("SKYDRIVE_GRAPH_LOGIN_URI") ?? GraphOpenAuthorization.OAuthUrl)
                                 {
                                     UserAgent = Provider.GetUserAgent()
                                 };
            // Both endpoints take the same form fields; only the path and the client credentials
            // depend on the API.
            var request = new RestRequest(isLive ? "oauth20_token.srf" : "common/oauth2/v2.0/token", Method.POST)
                .AddParameter(new Parameter("client_id", isLive ? SkyDriveConfigurationInfo.ClientId : GraphOpenAuthorization.ClientId, ParameterType.GetOrPost))
                .AddParameter(new Parameter("redirect_uri", isLive ? SkyDriveConfigurationInfo.RedirectUri : GraphOpenAuthorization.RedirectUri, ParameterType.GetOrPost))
                .AddParameter(new Parameter("client_secret", isLive ? SkyDriveConfigurationInfo.ClientSecret : GraphOpenAuthorization.ClientSecret, ParameterType.GetOrPost))
                .AddParameter(new Parameter("refresh_token", authInfo.RefreshToken, ParameterType.GetOrPost))
                .AddParameter(new Parameter("grant_type", "refresh_token", ParameterType.GetOrPost));
            // RestSharp's Execute does not throw on failure. The check below turns a transport
            // failure or a non-success status into the thrown exception.
            var response = restClient.Execute(request);
            Exception exception;
            if (ResponseChecker.HasError(response, out exception))
                throw exception;
            // The new instance gets a fresh issue time. If the reply omits refresh_token, its
            // RefreshToken is empty rather than the old value.
            return new AuthInfo(JObject.Parse(response.Content), authInfo.OneDriveApiType);
        }
    }
}
