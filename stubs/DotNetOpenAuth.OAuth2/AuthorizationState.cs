// Stand-in for DotNetOpenAuth's OAuth 2 types: an authorization's tokens and a server's endpoints, as the
// Google Drive destination calls them.
using System;
using System.Collections.Generic;

namespace DotNetOpenAuth.OAuth2
{
    /// <summary>
    /// The tokens of one authorization and the scopes it asks for.
    /// </summary>
    public interface IAuthorizationState
    {
        HashSet<string> Scope { get; }

        Uri Callback { get; set; }

        string AccessToken { get; set; }

        string RefreshToken { get; set; }

        DateTime? AccessTokenExpirationUtc { get; set; }

        DateTime? AccessTokenIssueDateUtc { get; set; }
    }

    public class AuthorizationState : IAuthorizationState
    {
        public AuthorizationState(IEnumerable<string> scopes = null)
        {
            Scope = new HashSet<string>(scopes ?? new string[0]);
        }

        public HashSet<string> Scope { get; private set; }

        public Uri Callback { get; set; }

        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }

        public DateTime? AccessTokenExpirationUtc { get; set; }

        public DateTime? AccessTokenIssueDateUtc { get; set; }
    }

    /// <summary>
    /// Where an authorization server signs the user in and issues tokens.
    /// </summary>
    public class AuthorizationServerDescription
    {
        public Uri AuthorizationEndpoint { get; set; }

        public Uri TokenEndpoint { get; set; }
    }
}
