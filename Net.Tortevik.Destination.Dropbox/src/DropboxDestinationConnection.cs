/*
 * Supplies Dropbox API clients built from one lazily created service provider that all instances
 * share. Static helpers drive the OAuth1 flow: fetch a request token and an authorize URL, then
 * exchange the authorized token and its verifier for an access token. Opening a connection builds
 * a client from the destination's configured credentials. When the underlying request factory is a
 * WebClient one, it also sets the timeout and Expect100Continue. Closing only drops the client
 * reference.
 */
using Spring.Http.Client;
using Spring.Social.Dropbox.Api;
using Spring.Social.Dropbox.Api.Impl;
using Spring.Social.Dropbox.Connect;
using Spring.Social.OAuth1;
using Net.Tortevik.Destination.Core;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Back.Tests")]

namespace Net.Tortevik.Destination.Dropbox
{
    public sealed class DropboxDestinationConnection : DestinationConnectionBase
    {
        private const string ConsumerKey = "YOUR_DROPBOX_APP_KEY";

        private const string ConsumerSecret = "YOUR_DROPBOX_APP_SECRET";

        /// <summary>
        /// Volatile so the unlocked null check sees a provider created under the lock by another
        /// thread.
        /// </summary>
        private static volatile DropboxServiceProvider _serviceProvider;

        private static readonly object SyncRoot = new object();

	    public DropboxDestinationConnection(IBackupDestination destination)
            : base(destination)
        {
        }

        public IDropbox Dropbox { get; private set; }

        protected override void OpenConnection()
        {
            // Null when the configuration is not set; the casts below then give null, and Dropbox
            // stays null after opening.
            var dropbox = GetApi();

            var template = (dropbox as DropboxTemplate)?.RestTemplate;
            var requestFactory = template?.RequestFactory as WebClientHttpRequestFactory;
            if (requestFactory != null)
            {
                // 3 * 60 * 1000 = 180,000 milliseconds, i.e. three minutes.
                requestFactory.Timeout = 3 * 60*1000;
                requestFactory.Expect100Continue = true;
            }

            Dropbox = dropbox;
        }

        protected override void CloseConnection()
        {
            Dropbox = null;
        }

        private static DropboxServiceProvider ServiceProvider
        {
            get
            {
                if (_serviceProvider == null)
                {
                    lock (SyncRoot)
                    {
                        if (_serviceProvider == null)
                        {
                            // Created once with the fixed consumer key and secret and full access
                            // level.
                            _serviceProvider =
                                new DropboxServiceProvider(ConsumerKey, ConsumerSecret, AccessLevel.Full);
                        }
                    }
                }

                return _serviceProvider;
            }
        }

        internal static void FetchAuthorizeUrl(out string url, out OAuthToken authToken)
        {
            var serviceProvider = ServiceProvider;

            // Fetched with an empty callback URL; the caller must keep authToken and pass it back
            // to GetAccessToken with the verifier.
            authToken = serviceProvider.OAuthOperations.FetchRequestToken(string.Empty, null);
            url = serviceProvider.OAuthOperations.BuildAuthorizeUrl(authToken.Value, null);
        }

        internal static OAuthToken GetAccessToken(OAuthToken authToken, string verifier)
        {
            var serviceProvider = ServiceProvider;

            var authorizedRequestToken = new AuthorizedRequestToken(authToken, verifier);
            return serviceProvider.OAuthOperations.ExchangeForAccessToken(authorizedRequestToken, null);
        }

        internal static IDropbox GetApi(string accessToken, string accessSecret)
		{
		    return ServiceProvider.GetApi(accessToken, accessSecret);
		}

        internal IDropbox GetApi()
        {
            var configuration = Destination.Configuration as DropboxDestinationConfiguration;
            // IsSet needs only one of the two values, so a client can be built with the other one
            // empty.
            if (!configuration.ConfigurationInfo.IsSet)
            {
                return null;
            }

            return GetApi(configuration.AccessToken, configuration.AccessSecret);
        }
    }
}
