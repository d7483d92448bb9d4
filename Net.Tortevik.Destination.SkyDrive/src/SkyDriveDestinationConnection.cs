/*
 * Supplies OneDrive connections whose Provider obtains tokens through GetAuthInfo. OpenConnection
 * loads the stored token set once from the configuration and creates a Provider that calls back
 * into GetAuthInfo for each token it needs, and CloseConnection drops both. GetAuthInfo refreshes
 * the cached token when less than RefreshTokenTimeAlert remains, saves the refreshed set to the
 * configuration and caches it. With nothing cached, it defers to the configuration's own
 * load-and-refresh path. Failures while opening or closing are wrapped in DestinationException.
 */
using System;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.SkyDrive.Business;
using Net.Tortevik.Destination.SkyDrive.Resources;
using NLog;
using NLog.Fluent;

namespace Net.Tortevik.Destination.SkyDrive
{
    /// <summary>
    /// An OneDrive destination connection representation.
    /// </summary>
    public class SkyDriveDestinationConnection : DestinationConnectionBase
    {
        /// <summary>
        /// Creates an instance of <see cref="SkyDriveDestinationConnection"/>.
        /// </summary>
        /// <param name="destination">An associated destination.</param>
        public SkyDriveDestinationConnection(IBackupDestination destination)
            : base(destination)
        {
        }

        /// <summary>
        /// Opens a connection.
        /// </summary>
        protected override void OpenConnection()
        {
            try
            {
                // An open connection keeps its cached token and provider; if the configuration
                // returned null, the next open tries again.
                if (_authInfo == null)
                {
                    var configuration = Destination.Configuration as SkyDriveDestinationConfiguration;
                    SetAuthInfo(configuration.GetAuthInfo());
                    Provider = new Provider(GetAuthInfo);
                }
            }
            catch (Exception e)
            {
                throw new DestinationException(8001, LocalStrings.ConnectionOpeningError,
                                               e, true);
            }
        }

        /// <summary>
        /// Closes a connection.
        /// </summary>
        protected override void CloseConnection()
        {
            try
            {
                SetAuthInfo(null);
                Provider = null;
            }
            catch (Exception e)
            {
                throw new DestinationException(8002, LocalStrings.ConnectionClosingError,
                                               e, true);
            }
        }

        internal AuthInfo GetAuthInfo()
        {
            var result = _authInfo;
            if (result != null)
            {
                var now = DateTime.UtcNow;
                // Example: 14 minutes left is under the 15-minute margin, so the token is
                // refreshed, written back to the configuration for other consumers, and cached
                // here.
                if (result.AccessTokenExpirationUtc - now < SkyDriveConfigurationInfo.RefreshTokenTimeAlert)
                {
                    result = AuthInfo.RequestRefresh(result);
                    var cfg = Destination.Configuration as SkyDriveDestinationConfiguration;
                    cfg.SaveAuthInfo(result);
                    _authInfo = result;
                }
            }
            else
            {
                // This result is not cached, so while nothing is cached each call loads, and
                // possibly refreshes, from storage.
                result = (Destination.Configuration as SkyDriveDestinationConfiguration).GetAuthInfo();
            }

            return result;
        }

        internal void SetAuthInfo(AuthInfo authInfo)
        {
            _authInfo = authInfo;
        }

        internal Provider Provider
        {
            // When no provider has been assigned, a new one is built on each read and not stored.
            get { return _provider ?? new Provider(GetAuthInfo); }
            set { _provider = value; }
        }

        private AuthInfo _authInfo;

        private Provider _provider;
    }
}
