/*
 * Holds the auth token and Provider for one open connection to the remote service. OpenConnection
 * loads the token from the configuration and builds a Provider whose token source is GetAuthToken.
 * As a result, each request can refresh a token that is close to expiry and save it back through
 * the configuration. CloseConnection clears both. Failures while opening or closing are logged and
 * rethrown as DestinationException with codes 7001 and 7002.
 */
using System;
using NLog;
using Net.Tortevik.Destination.Boxcom.Business;
using Net.Tortevik.Destination.Boxcom.Resources;
using Net.Tortevik.Destination.Core;

namespace Net.Tortevik.Destination.Boxcom {
    public class BoxcomDestinationConnection : DestinationConnectionBase {
        private AuthToken _authToken;
        private Provider _provider;

        public BoxcomDestinationConnection(IBackupDestination destination)
            : base(destination) {
        }

        protected override void OpenConnection() {
            Logger log = Log;
            log.Debug("OpenConnection");
            try {
                // Reopening while a token is cached keeps the existing token and provider.
                if (_authToken == null) {
                    log.Trace("OpenConnection. Auth token is null.");
                    var destinationConfiguration = (BoxcomDestinationConfiguration)Destination.Configuration;
                    SetAuthToken(destinationConfiguration.GetAuthToken());
                    // The method group is passed instead of a token, so the provider gets the
                    // current token on every use and triggers refreshes.
                    Provider = new Provider(GetAuthToken);
                } else {
                    log.Trace("OpenConnection. Auth token is specified.");
                }
            } catch(Exception exception) {
                log.ErrorException("OpenConnection", exception);
                const int errorCode = 7001;
                throw new DestinationException(errorCode, LocalStrings.ConnectionOpeningError, exception, true);
            }
        }

        protected override void CloseConnection() {
            Logger log = Log;
            log.Debug("CloseConnection");
            try {
                SetAuthToken(null);
                Provider = null;
            } catch(Exception exception) {
                log.ErrorException("CloseConnection", exception);
                const int errorCode = 7002;
                throw new DestinationException(errorCode, LocalStrings.ConnectionClosingError, exception, true);
            }
        }

        /// <summary>
        /// When a token is cached and expires in under 15 minutes, or has already expired (a
        /// negative difference), it is refreshed, saved and re-cached. For example, with expiry at
        /// 12:10 and now 12:00, the 10 minutes left are below 15, so it refreshes. Without a cached
        /// token, it reads the configuration on every call and caches nothing.
        /// </summary>
        internal AuthToken GetAuthToken() {
            Logger log = Log;
            log.Debug("GetAuthToken");
            AuthToken result = _authToken;
            if (result != null) {
                log.Trace("GetAuthToken. Auth token is specified.");
                //check expure
                DateTime now = DateTime.UtcNow;
                if (result.AccessTokenExpirationUtc - now < BoxcomConfigurationInfo.RefreshTokenTimeAlert) {
                    log.Trace("GetAuthToken. Refreshing the token...");
                    result = AuthToken.RequestRefresh(result);

                    var destinationConfiguration = (BoxcomDestinationConfiguration)Destination.Configuration;
                    log.Trace("GetAuthToken. Saving the new token...");
                    // The refreshed token is persisted so that later connections and the
                    // configuration info see it.
                    destinationConfiguration.SaveAuthToken(result);
                    _authToken = result;
                } else {
                    log.Trace("GetAuthToken. The token is still valid.");
                }
            } else {
                log.Trace("GetAuthToken. Auth token is not specified. Getting from configuration...");
                var cfg = (BoxcomDestinationConfiguration) Destination.Configuration;
                result = cfg.GetAuthToken();
            }
            return result;
        }

        internal void SetAuthToken(AuthToken value) {
            _authToken = value;
        }

        /// <summary>
        /// Falls back to the configuration's token when GetAuthToken returns null.
        /// </summary>
        internal AuthToken FetchAuthorization() {
            AuthToken result = GetAuthToken();
            if (result == null) {
                var cfg = (BoxcomDestinationConfiguration) Destination.Configuration;
                result = cfg.GetAuthToken();
            }
            return result;
        }

        internal Provider Provider {
            get {
                // While closed, each access builds a new uncached Provider; it still uses
                // GetAuthToken, which then reads the token from the configuration.
                return _provider ?? new Provider(GetAuthToken);
            }
            private set {
                _provider = value;
            }
        }

        /// <summary>
        /// The logger is looked up on each access rather than stored.
        /// </summary>
        private static Logger Log {
            get {
                return LogManager.GetCurrentClassLogger();
            }
        }
    }
}
