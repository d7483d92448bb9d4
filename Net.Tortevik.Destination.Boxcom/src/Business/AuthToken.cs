/*
 * Holds an OAuth2 access and refresh token pair parsed from a JSON token response. The parsing
 * constructor throws AuthenticationException when the response has an "error" field, and it
 * records the issue time at the moment of parsing. RequestRefresh posts a refresh_token grant,
 * checks the response with ResponseChecker, and parses the body into a new token.
 */
using System;
using System.Security.Authentication;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Net.Tortevik.Destination.Boxcom.Business
{
    public class AuthToken
    {
        private const string AuthTokenUrl = "https://api.box.com/oauth2/token";
        private const string ClientId = "YOUR_CLIENT_ID";
        private const string ClientSecret = "YOUR_CLIENT_SECRET";

        public AuthToken() { }

        public AuthToken(string data) :this(JObject.Parse(data)){}

        public AuthToken(JObject data)
        {
            var error = data.GetPropertyValue("error", string.Empty);
            if (!string.IsNullOrEmpty(error))
            {
                var errorDescription = data.GetPropertyValue("error_description", string.Empty);
                throw new AuthenticationException(string.Format("{0}: {1}", error, errorDescription));
            }
            // Expiry is counted from the moment of parsing, not from when the server issued the
            // token. For example, expires_in 1800 parsed at 10:00 UTC gives 10:30 UTC.
            var issueDateUtc = DateTime.UtcNow;
            AccessToken = data.GetPropertyValue("access_token", string.Empty);
            RefreshToken = data.GetPropertyValue("refresh_token", string.Empty);
            AccessTokenIssueDateUtc = issueDateUtc;
            var expiresIn = data.GetIntValue("expires_in");
            // Without an expires_in value, the token is assumed to last 3600 seconds.
            AccessTokenExpirationUtc = expiresIn == null ? issueDateUtc.AddSeconds(3600) : issueDateUtc.AddSeconds(expiresIn.Value);
        }

        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }

        public DateTime AccessTokenIssueDateUtc { get; set; }

        public DateTime AccessTokenExpirationUtc { get; set; }

        internal static AuthToken RequestRefresh(AuthToken authToken)
        {
            // The BOXCOM_AUTH_TOKEN_URL environment variable, when set, replaces the default token
            // endpoint.
            var restClient = new RestClient(Environment.GetEnvironmentVariable("BOXCOM_AUTH_TOKEN_URL") ?? AuthTokenUrl);
            var request = new RestRequest(Method.POST)
                                 .AddParameter(new Parameter("grant_type", "refresh_token", ParameterType.GetOrPost))
                                 .AddParameter(new Parameter("refresh_token", authToken.RefreshToken, ParameterType.GetOrPost))
                                 .AddParameter(new Parameter("client_id", ClientId, ParameterType.GetOrPost))
                                 .AddParameter(new Parameter("client_secret", ClientSecret, ParameterType.GetOrPost));
            var response = restClient.Execute(request);
            Exception exception;
            // The body is parsed only when the check finds no error. The parsing constructor can
            // still throw if the body carries an "error" field.
            if (ResponseChecker.HasError(response, out exception))
                throw exception;
            var result = new AuthToken(response.Content);
            return result;
        }
    }
}
