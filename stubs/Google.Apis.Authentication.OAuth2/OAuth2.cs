// Stand-in for the old Google OAuth 2 authenticator: Google's endpoints, the installed-application client
// (sign-in address, code and refresh grants over HTTP) and the authenticator that puts its token on requests.
using System;
using System.Linq;
using System.Net;
using System.Text;
using DotNetOpenAuth.OAuth2;
using Google.Apis.Authentication;
using Google.Apis.Requests;
using Newtonsoft.Json.Linq;

namespace Google.Apis.Authentication.OAuth2
{
    public static class GoogleAuthenticationServer
    {
        /// <summary>
        /// Google's sign-in and token endpoints; GOOGLEDRIVE_AUTHORIZE_URI and GOOGLEDRIVE_TOKEN_URI replace them when set.
        /// </summary>
        public static AuthorizationServerDescription Description
        {
            get
            {
                return new AuthorizationServerDescription
                    {
                        AuthorizationEndpoint = new Uri(Environment.GetEnvironmentVariable("GOOGLEDRIVE_AUTHORIZE_URI") ?? "https://accounts.google.com/o/oauth2/auth"),
                        TokenEndpoint = new Uri(Environment.GetEnvironmentVariable("GOOGLEDRIVE_TOKEN_URI") ?? "https://accounts.google.com/o/oauth2/token")
                    };
            }
        }
    }

    /// <summary>
    /// Puts the access token of the state the provider gives on each request; asks again once it has expired.
    /// </summary>
    public class OAuth2Authenticator<TClient> : IAuthenticator
    {
        private readonly TClient _client;
        private readonly Func<TClient, IAuthorizationState> _authProvider;

        public OAuth2Authenticator(TClient client, Func<TClient, IAuthorizationState> authProvider)
        {
            _client = client;
            _authProvider = authProvider;
        }

        public IAuthorizationState State { get; private set; }

        public void ApplyAuthenticationToRequest(HttpWebRequest request)
        {
            if (State == null || State.AccessTokenExpirationUtc < DateTime.UtcNow)
            {
                State = _authProvider(_client);
            }
            request.Headers[HttpRequestHeader.Authorization] = "Bearer " + State.AccessToken;
        }
    }
}

namespace Google.Apis.Authentication.OAuth2.DotNetOpenAuth
{
    /// <summary>
    /// An installed application's OAuth 2 client: builds the sign-in address and exchanges codes and refresh tokens.
    /// </summary>
    public class NativeApplicationClient
    {
        private readonly AuthorizationServerDescription _server;
        private readonly string _clientId;
        private readonly string _clientSecret;

        public NativeApplicationClient(AuthorizationServerDescription server, string clientId, string clientSecret)
        {
            _server = server;
            _clientId = clientId;
            _clientSecret = clientSecret;
        }

        /// <summary>
        /// The address where the user signs in and is shown the code.
        /// </summary>
        public Uri RequestUserAuthorization(IAuthorizationState authorization)
        {
            return new Uri(_server.AuthorizationEndpoint + "?" + Form(
                "response_type", "code", "client_id", _clientId, "redirect_uri", authorization.Callback.ToString(),
                "scope", string.Join(" ", authorization.Scope)));
        }

        public IAuthorizationState ProcessUserAuthorization(string authCode, IAuthorizationState authorization)
        {
            RequestTokens(authorization, "grant_type", "authorization_code", "code", authCode,
                          "redirect_uri", authorization.Callback.ToString());
            return authorization;
        }

        /// <summary>
        /// Refreshes the access token unless it stays valid longer than skipIfUsefulLifeExceeds; true when refreshed.
        /// </summary>
        public bool RefreshToken(IAuthorizationState authorization, TimeSpan? skipIfUsefulLifeExceeds)
        {
            if (skipIfUsefulLifeExceeds.HasValue && authorization.AccessTokenExpirationUtc.HasValue &&
                authorization.AccessTokenExpirationUtc.Value - DateTime.UtcNow > skipIfUsefulLifeExceeds.Value)
            {
                return false;
            }
            RequestTokens(authorization, "grant_type", "refresh_token", "refresh_token", authorization.RefreshToken);
            return true;
        }

        private void RequestTokens(IAuthorizationState authorization, params string[] grant)
        {
            var body = Encoding.UTF8.GetBytes(Form(grant.Concat(new[] {"client_id", _clientId, "client_secret", _clientSecret}).ToArray()));
            var request = Http.Create("POST", _server.TokenEndpoint.ToString(), null);
            JObject json;
            using (var response = Http.Send(request, "application/x-www-form-urlencoded", body, body.Length))
            {
                json = JObject.Parse(Http.ReadText(response));
            }
            var now = DateTime.UtcNow;
            authorization.AccessToken = (string)json["access_token"];
            authorization.RefreshToken = (string)json["refresh_token"] ?? authorization.RefreshToken;
            authorization.AccessTokenIssueDateUtc = now;
            authorization.AccessTokenExpirationUtc = json["expires_in"] != null ? now.AddSeconds((int)json["expires_in"]) : (DateTime?)null;
        }

        private static string Form(params string[] pairs)
        {
            return string.Join("&", Enumerable.Range(0, pairs.Length / 2)
                .Select(i => pairs[2 * i] + "=" + Uri.EscapeDataString(pairs[2 * i + 1])));
        }
    }
}
