// Replacement for Spring.Social.Core's OAuth 1 support (Spring.Social.OAuth1): the members the Dropbox
// destination calls. Requests are signed with HMAC-SHA1 (OAuth 1.0, RFC 5849) in the Authorization header.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Spring.Http;
using Spring.Http.Client;
using Spring.Rest.Client;

namespace Spring.Social.OAuth1
{
    public class OAuthToken
    {
        public OAuthToken(string value, string secret)
        {
            Value = value;
            Secret = secret;
        }

        public string Value { get; private set; }

        public string Secret { get; private set; }
    }

    /// <summary>A request token the user has approved, with the verifier given back (none in OAuth 1.0).</summary>
    public class AuthorizedRequestToken : OAuthToken
    {
        public AuthorizedRequestToken(OAuthToken requestToken, string verifier)
            : base(requestToken.Value, requestToken.Secret)
        {
            Verifier = verifier;
        }

        public string Verifier { get; private set; }
    }

    public class OAuth1Parameters : NameValueCollection
    {
    }

    public interface IOAuth1Operations
    {
        OAuthToken FetchRequestToken(string callbackUrl, NameValueCollection additionalParameters);

        string BuildAuthorizeUrl(string requestToken, OAuth1Parameters parameters);

        OAuthToken ExchangeForAccessToken(AuthorizedRequestToken requestToken, NameValueCollection additionalParameters);
    }

    /// <summary>The three steps of the OAuth 1 sign-in against a provider's endpoints.</summary>
    public class OAuth1Template : IOAuth1Operations
    {
        private readonly string _consumerKey;
        private readonly string _consumerSecret;
        private readonly string _requestTokenUrl;
        private readonly string _authorizeUrl;
        private readonly string _accessTokenUrl;

        public OAuth1Template(string consumerKey, string consumerSecret, string requestTokenUrl, string authorizeUrl, string accessTokenUrl)
        {
            _consumerKey = consumerKey;
            _consumerSecret = consumerSecret;
            _requestTokenUrl = requestTokenUrl;
            _authorizeUrl = authorizeUrl;
            _accessTokenUrl = accessTokenUrl;
        }

        /// <summary>
        /// additionalParameters is ignored here, as in ExchangeForAccessToken; Spring.Social sends
        /// them with the token request.
        /// </summary>
        public OAuthToken FetchRequestToken(string callbackUrl, NameValueCollection additionalParameters)
        {
            var oauthParameters = new NameValueCollection();
            if (!string.IsNullOrEmpty(callbackUrl))
            {
                oauthParameters["oauth_callback"] = callbackUrl;
            }
            return ExchangeForToken(_requestTokenUrl, null, oauthParameters);
        }

        /// <summary>
        /// The parameters argument is ignored; Spring.Social adds its values to the authorize URL.
        /// </summary>
        public string BuildAuthorizeUrl(string requestToken, OAuth1Parameters parameters)
        {
            return _authorizeUrl + "?oauth_token=" + SigningSupport.Encode(requestToken);
        }

        public OAuthToken ExchangeForAccessToken(AuthorizedRequestToken requestToken, NameValueCollection additionalParameters)
        {
            var oauthParameters = new NameValueCollection();
            if (!string.IsNullOrEmpty(requestToken.Verifier))
            {
                oauthParameters["oauth_verifier"] = requestToken.Verifier;
            }
            return ExchangeForToken(_accessTokenUrl, requestToken, oauthParameters);
        }

        private OAuthToken ExchangeForToken(string url, OAuthToken token, NameValueCollection oauthParameters)
        {
            var template = new RestTemplate();
            template.RequestInterceptors.Add(new OAuth1RequestInterceptor(_consumerKey, _consumerSecret, token, oauthParameters));
            return template.Execute(url, HttpMethod.POST, null, new TokenExtractor());
        }

        /// <summary>Reads "oauth_token=...&amp;oauth_token_secret=..."; any other status than 200 is an error.</summary>
        private class TokenExtractor : IResponseExtractor<OAuthToken>
        {
            public OAuthToken ExtractData(IClientHttpResponse response)
            {
                string body;
                using (var reader = new StreamReader(response.Body))
                {
                    body = reader.ReadToEnd();
                }
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new InvalidOperationException(string.Format("{0} {1}: {2}", (int)response.StatusCode, response.StatusDescription, body));
                }
                var values = HttpUtility.ParseQueryString(body);
                return new OAuthToken(values["oauth_token"], values["oauth_token_secret"]);
            }
        }
    }

    /// <summary>A client of an API whose requests are signed with the consumer's and the user's OAuth 1 credentials.</summary>
    public abstract class AbstractOAuth1ApiBinding
    {
        protected AbstractOAuth1ApiBinding(string consumerKey, string consumerSecret, string accessToken, string accessTokenSecret)
        {
            RestTemplate = new RestTemplate();
            RestTemplate.RequestInterceptors.Add(new OAuth1RequestInterceptor(consumerKey, consumerSecret,
                new OAuthToken(accessToken, accessTokenSecret), new NameValueCollection()));
        }

        public RestTemplate RestTemplate { get; private set; }
    }

    /// <summary>Signs each request: the Authorization header carries the oauth_* parameters and the signature.</summary>
    internal class OAuth1RequestInterceptor : IClientHttpRequestBeforeInterceptor
    {
        private readonly string _consumerKey;
        private readonly string _consumerSecret;
        private readonly OAuthToken _token;
        private readonly NameValueCollection _oauthParameters;

        public OAuth1RequestInterceptor(string consumerKey, string consumerSecret, OAuthToken token, NameValueCollection oauthParameters)
        {
            _consumerKey = consumerKey;
            _consumerSecret = consumerSecret;
            _token = token;
            _oauthParameters = oauthParameters;
        }

        public void BeforeExecute(IClientHttpRequest request)
        {
            request.Headers[HttpRequestHeader.Authorization] = SigningSupport.BuildAuthorizationHeader(request, _consumerKey,
                _consumerSecret, _token, _oauthParameters);
        }
    }

    internal static class SigningSupport
    {
        private static readonly Random Nonces = new Random();

        public static string BuildAuthorizationHeader(IClientHttpRequest request, string consumerKey, string consumerSecret,
            OAuthToken token, NameValueCollection extraOAuthParameters)
        {
            var oauth = new SortedDictionary<string, string>(StringComparer.Ordinal)
                {
                    {"oauth_consumer_key", consumerKey},
                    {"oauth_signature_method", "HMAC-SHA1"},
                    {"oauth_timestamp", ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString()},
                    {"oauth_nonce", Nonces.Next().ToString("x8") + Guid.NewGuid().ToString("N")},
                    {"oauth_version", "1.0"}
                };
            if (token != null)
            {
                oauth["oauth_token"] = token.Value;
            }
            foreach (string name in extraOAuthParameters)
            {
                oauth[name] = extraOAuthParameters[name];
            }

            // the signed parameters: the oauth_* ones, the query's and a form body's
            var parameters = oauth.Select(x => new KeyValuePair<string, string>(x.Key, x.Value)).ToList();
            AddAll(parameters, HttpUtility.ParseQueryString(request.Uri.Query));
            var contentType = request.Headers[HttpRequestHeader.ContentType];
            if (request.Body != null && contentType != null && contentType.StartsWith("application/x-www-form-urlencoded"))
            {
                AddAll(parameters, HttpUtility.ParseQueryString(Encoding.UTF8.GetString(request.Body)));
            }
            var normalized = string.Join("&", parameters
                .Select(x => new KeyValuePair<string, string>(Encode(x.Key), Encode(x.Value)))
                .OrderBy(x => x.Key, StringComparer.Ordinal).ThenBy(x => x.Value, StringComparer.Ordinal)
                .Select(x => x.Key + "=" + x.Value));
            var baseUri = request.Uri.GetLeftPart(UriPartial.Path);
            var baseString = request.Method + "&" + Encode(baseUri) + "&" + Encode(normalized);
            var key = Encode(consumerSecret) + "&" + Encode(token != null ? token.Secret : string.Empty);
            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(key)))
            {
                oauth["oauth_signature"] = Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString)));
            }
            return "OAuth " + string.Join(", ", oauth.Select(x => Encode(x.Key) + "=\"" + Encode(x.Value) + "\""));
        }

        private static void AddAll(List<KeyValuePair<string, string>> parameters, NameValueCollection values)
        {
            foreach (string name in values)
            {
                foreach (var value in values.GetValues(name))
                {
                    parameters.Add(new KeyValuePair<string, string>(name, value));
                }
            }
        }

        /// <summary>Percent-encodes all but the unreserved characters of RFC 3986, as OAuth asks.</summary>
        public static string Encode(string value)
        {
            var result = new StringBuilder();
            foreach (var b in Encoding.UTF8.GetBytes(value ?? string.Empty))
            {
                var c = (char)b;
                if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '-' || c == '.' || c == '_' || c == '~')
                {
                    result.Append(c);
                }
                else
                {
                    result.Append('%').Append(b.ToString("X2"));
                }
            }
            return result.ToString();
        }
    }
}
