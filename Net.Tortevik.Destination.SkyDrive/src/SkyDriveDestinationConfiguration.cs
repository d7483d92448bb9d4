/*
 * Holds the settings of a OneDrive destination, namely its Path, and manages the OAuth token set
 * stored as external common data of its SkyDriveConfigurationInfo. SaveAuthInfo writes each token
 * field and date under the ExternalParam keys, and LoadAuthInfo reads them back. GetAuthInfo wraps
 * loading in an expiry check that refreshes and re-saves the token when less than
 * RefreshTokenTimeAlert remains. The stored API type decides whether DoCreateDestination builds a
 * Live-based SkyDriveDestination or a Graph-based one. RaiseInitializeAuthorization clears the
 * cached user profile and then notifies subscribers, which SkyDriveConfigurationInfo and
 * SkyDriveDestination use to update their state.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.SkyDrive.Business;
using Net.Tortevik.Destination.SkyDrive.Controls;
using Net.Tortevik.Destination.SkyDrive.Graph;
using Net.Tortevik.Destination.SkyDrive.Resources;
using NLog;
using NLog.Fluent;
using Newtonsoft.Json.Linq;

namespace Net.Tortevik.Destination.SkyDrive
{
    /// <summary>
    /// Representation of OneDrive destination configuration.
    /// </summary>
    public class SkyDriveDestinationConfiguration : DestinationConfigurationBase
    {
        /// <summary>
        /// Serializes the reload-and-refresh step in GetAuthInfo so that concurrent callers do not
        /// refresh the same token at once.
        /// </summary>
        private readonly object _syncRoot;
        /// <summary>
        /// Initializes a new instance of the <see cref="SkyDriveDestinationConfiguration"/>.
        /// </summary>
        public SkyDriveDestinationConfiguration()
        {
            _syncRoot = new object();
            CheckSizeAfterUploading = false;

            InitializeInstance(this);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SkyDriveDestinationConfiguration"/>.
        /// </summary>
        /// <param name="destinationId">An identifier.</param>
        public SkyDriveDestinationConfiguration(Guid destinationId)
        {
            // This constructor, used by CreateClone, skips InitializeInstance, so Path stays null
            // until CopyTo assigns it.
            _syncRoot = new object();
            CheckSizeAfterUploading = false;
            DestinationId = destinationId;
        }

        private static void InitializeInstance(SkyDriveDestinationConfiguration configuration)
        {
            configuration.Path = string.Empty;
        }

        /// <summary>
        /// Gets or sets destination path.
        /// </summary>
        [XmlAttribute("Path")]
        public string Path
        {
            get { return _path; }
            set
            {
                // The change event fires only on a real change; SkyDriveConfigurationInfo and
                // SkyDriveDestination listen for "Path" to recompute IsSet and the display text.
                if (_path != value)
                {
                    _path = value;
                    RaisePropertyChanged("Path");
                }
            }
        }

        /// <summary>
        /// Gets a configuration name.
        /// </summary>
        public override string Name
        {
            get { return LocalStrings.SkyDriveConfigurationName; }
        }

        /// <summary>
        /// Creates an instance of the external representation of the configuration.
        /// </summary>
        /// <returns>Instance of an associated configuration information.</returns>
        protected override IConfigurationInfo<IDestinationConfiguration> DoCreateConfigurationInfo()
        {
            return new SkyDriveConfigurationInfo(this);
        }

        /// <summary>
        /// Creates a new instance of <see cref="IBackupDestination"/> type.
        /// </summary>
        /// <returns>An instance of <see cref="IBackupDestination"/> type.</returns>
        protected override IBackupDestination DoCreateDestination()
        {
            IBackupDestination result;
            // Missing or incomplete stored tokens make GetAuthInfo return null, which selects
            // Live; only a stored non-Live API type yields the Graph destination. Reading the auth
            // info here can also refresh an expiring token.
            var apiType = GetAuthInfo()?.OneDriveApiType ?? OneDriveApiType.Live;
            switch (apiType)
            {
                case OneDriveApiType.Live:
                    result = new SkyDriveDestination {Configuration = this};
                    break;

                default:
                    result = new OneDriveGraphDestination() {Configuration = this};
                    break;
            }

            return result;
        }

        /// <summary>
        /// Creates a new instance of a configuration control.
        /// </summary>
        /// <returns>An instance of <see cref="Control"/> type.</returns>
        protected override Control CreateConfigurationControl()
        {
            return new SkyDriveConfigurationControl();
        }
        
        protected override DestinationConfigurationBase CreateClone()
        {
            // Only the identifier goes into the new instance; Path and the cached profile are
            // copied by CopyTo.
            return new SkyDriveDestinationConfiguration(DestinationId);
        }

        /// <summary>
        /// Copies external configuration to specified instance.
        /// </summary>
        /// <param name="configuration">A source instance.</param>
        public override void CopyTo(IDestinationConfiguration configuration)
        {
            base.CopyTo(configuration);

            // Precondition: the target is a SkyDriveDestinationConfiguration with a
            // SkyDriveConfigurationInfo, since both cast results are dereferenced directly.
            var result = configuration as SkyDriveDestinationConfiguration;
            result.Path = Path;

            var info = ConfigurationInfo as SkyDriveConfigurationInfo;
            // Copying an already cached profile saves the target a fetch; when none is cached, the
            // target fetches its own on first use.
            if (info.IsUserInfoDefined)
            {
                var resultInfo = configuration.ConfigurationInfo as SkyDriveConfigurationInfo;
                resultInfo.SetUserInfo(info.GetUserInfo());
            }
        }

        internal event EventHandler<EventArgs> InitializeAuthorization;

        internal void RaiseInitializeAuthorization(EventArgs e)
        {
            var info = ConfigurationInfo as SkyDriveConfigurationInfo;
            // The cached profile is cleared before handlers run, so a text update triggered by the
            // event fetches the newly authorized account instead of the previous one.
            info.SetUserInfo(null);

            // Copying the delegate to a local keeps the null check and the call consistent if a
            // handler unsubscribes concurrently.
            var handler = InitializeAuthorization;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        internal AuthInfo SaveAuthInfo(JObject data, OneDriveApiType apiType)
        {
            // Builds the token set from the JSON token response, persists it and returns the same
            // instance.
            var authInfo = new AuthInfo(data, apiType);
            SaveAuthInfo(authInfo);

            return authInfo;
        }

        internal void SaveAuthInfo(AuthInfo authInfo)
        {
            if (authInfo == null)
            {
                // A null argument writes nothing and leaves the previously stored values in place.
                return;
            }

            var log = Logger;
            // Only token lengths are logged, so token values stay out of the log.
            log.Debug(
                "SaveAuthInfo. Saving authorization data... TokenType: \"{0}\"; AccessTokenLength: \"{1}\"; RefreshTokenLength: \"{2}\" AccessTokenIssueDateUtc: \"{3}\"; AccessTokenExpirationUtc: \"{4}\"",
                authInfo.TokenType,
                authInfo.AccessToken?.Length ?? 0,
                authInfo.RefreshToken?.Length ?? 0,
                authInfo.AccessTokenIssueDateUtc,
                authInfo.AccessTokenExpirationUtc);

            var info = ConfigurationInfo;
            try
            {
                info.SaveExternalCommonData(SkyDriveConfigurationInfo.ExternalParamAccessToken, authInfo.AccessToken);
                info.SaveExternalCommonData(SkyDriveConfigurationInfo.ExternalParamRefreshToken, authInfo.RefreshToken);
                info.SaveExternalCommonData(SkyDriveConfigurationInfo.ExternalParamAuthenticationToken, authInfo.AuthenticationToken);
                info.SaveExternalCommonData(SkyDriveConfigurationInfo.ExternalParamTokenType, authInfo.TokenType);
                // The quoted separators give a culture-independent year-month-day 'T'
                // hour:minute:second form with no time-zone suffix, which DateTime.TryParse in
                // LoadAuthInfo reads back.
                info.SaveExternalCommonData(SkyDriveConfigurationInfo.ExternalParamAccessTokenIssueDateUtc,
                                            authInfo.AccessTokenIssueDateUtc.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss"));
                info.SaveExternalCommonData(SkyDriveConfigurationInfo.ExternalParamAccessTokenExpirationUtc,
                                            authInfo.AccessTokenExpirationUtc.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss"));
                info.SaveExternalCommonData(SkyDriveConfigurationInfo.ExternalParamOneDriveApiType,
                                            authInfo.OneDriveApiType.ToString());
            }
            catch (Exception ex)
            {
                log.Error().Exception(ex).Message("SaveAuthInfo. Exception").Write();

                // The exception is rethrown after logging so that callers see the failure; entries
                // written before the failing call remain saved.
                throw;
            }
        }

        internal AuthInfo GetAuthInfo()
        {
            var log = Logger;
            log.Debug("GetAuthInfo. Getting an authorization information...");

            var result = LoadAuthInfo();
            if (result != null)
            {
                // Without both an access token and a refresh token the data cannot be used or
                // renewed, so null is returned and DoCreateDestination falls back to Live.
                if (string.IsNullOrEmpty(result.AccessToken) || string.IsNullOrEmpty(result.RefreshToken))
                {
                    result = null;
                }
                else
                {
                    // Example: with expiry at 10:00 UTC and now 09:50, toExpire is 10 minutes,
                    // below the 15-minute margin, so the refresh path runs; at 09:40 it is 20
                    // minutes and the loaded data is returned. An expiry of DateTime.MinValue
                    // gives a large negative span and forces a refresh.
                    var toExpire = result.AccessTokenExpirationUtc - DateTime.UtcNow;
                    log.Trace("GetAuthInfo. Time to access token expiration (1): \"{0}\"", toExpire);
                    if (toExpire < SkyDriveConfigurationInfo.RefreshTokenTimeAlert)
                    {
                        // Maybe the token must be updated
                        lock (_syncRoot)
                        {
                            log.Trace("GetAuthInfo. Reloading the authorization information...");
                            // Reloading inside the lock picks up a token another thread may have
                            // refreshed and saved while this one waited, so the refresh runs only
                            // if the reloaded data is still near expiry.
                            result = LoadAuthInfo();
                            if (result != null)
                            {
                                toExpire = result.AccessTokenExpirationUtc - DateTime.UtcNow;
                                log.Trace("GetAuthInfo. Time to access token expiration (2): \"{0}\"", toExpire);
                                if (toExpire < SkyDriveConfigurationInfo.RefreshTokenTimeAlert)
                                {
                                    // A refresh is needed to update the token
                                    log.Trace("GetAuthInfo. Refreshing the authorization token...");
                                    // The refreshed set is saved at once so that later loads and
                                    // other threads reuse it rather than refreshing again.
                                    result = AuthInfo.RequestRefresh(result);
                                    log.Trace("GetAuthInfo. Saving the new authorization data...");
                                    SaveAuthInfo(result);
                                }
                                else
                                {
                                    log.Trace("GetAuthInfo. The authorization information is NOT expired.");
                                }
                            }
                        }
                    }
                    else
                    {
                        log.Trace("GetAuthInfo. The authorization information is NOT expired.");
                    }
                }
            }
            else
            {
                log.Warn("GetAuthInfo. Authorization information is null");
            }

            return result;
        }

        private AuthInfo LoadAuthInfo()
        {
            var log = Logger;
            log.Debug("LoadAuthInfo. Loading authorization informaion...");

            AuthInfo result;
            try
            {
                var info = ConfigurationInfo;
                var accessToken = info.LoadExternalCommonData(SkyDriveConfigurationInfo.ExternalParamAccessToken, string.Empty);
                var refreshToken = info.LoadExternalCommonData(SkyDriveConfigurationInfo.ExternalParamRefreshToken, string.Empty);
                var tokenType = info.LoadExternalCommonData(SkyDriveConfigurationInfo.ExternalParamTokenType, string.Empty);
                var accessTokenIssueDateText = info.LoadExternalCommonData(SkyDriveConfigurationInfo.ExternalParamAccessTokenIssueDateUtc, string.Empty);
                var accessTokenExpirationText = info.LoadExternalCommonData(SkyDriveConfigurationInfo.ExternalParamAccessTokenExpirationUtc, string.Empty);
                var authenticationToken = info.LoadExternalCommonData(SkyDriveConfigurationInfo.ExternalParamAuthenticationToken, string.Empty);
                // A missing API-type entry defaults to Live; an unrecognized value makes
                // Enum.Parse throw, which is logged and rethrown below.
                var apiTypeText = info.LoadExternalCommonData(SkyDriveConfigurationInfo.ExternalParamOneDriveApiType, nameof(OneDriveApiType.Live));

                // Empty or unparseable dates become DateTime.MinValue rather than failing the
                // load; for the expiry this makes GetAuthInfo treat the token as expired.
                DateTime accessTokenIssueDate;
                if (string.IsNullOrEmpty(accessTokenIssueDateText))
                {
                    accessTokenIssueDate = DateTime.MinValue;
                }
                else if (!DateTime.TryParse(accessTokenIssueDateText, out accessTokenIssueDate))
                {
                    accessTokenIssueDate = DateTime.MinValue;
                }

                DateTime accessTokenExpiration;
                if (string.IsNullOrEmpty(accessTokenExpirationText))
                {
                    accessTokenExpiration = DateTime.MinValue;
                }
                else if (!DateTime.TryParse(accessTokenExpirationText, out accessTokenExpiration))
                {
                    accessTokenExpiration = DateTime.MinValue;
                }

                result = new AuthInfo
                {
                    AccessToken = accessToken,
                    RefreshToken = refreshToken,
                    AuthenticationToken = authenticationToken,
                    AccessTokenIssueDateUtc = accessTokenIssueDate,
                    AccessTokenExpirationUtc = accessTokenExpiration,
                    TokenType = tokenType,
                    OneDriveApiType = (OneDriveApiType)Enum.Parse(typeof(OneDriveApiType), apiTypeText)
                };

                log.Trace(
                    "LoadAuthInfo. Loaded. TokenType: \"{0}\"; AccessTokenLength: \"{1}\"; RefreshTokenLength: \"{2}\" AccessTokenIssueDateUtc: \"{3}\"; AccessTokenExpirationUtc: \"{4}\"; CurrentUtc: \"{5}\"",
                    result.TokenType,
                    result.AccessToken?.Length ?? 0,
                    result.RefreshToken?.Length ?? 0,
                    result.AccessTokenIssueDateUtc,
                    result.AccessTokenExpirationUtc,
                    DateTime.UtcNow);
            }
            catch (Exception e)
            {
                log.Error().Exception(e).Message("LoadAuthInfo. Exception").Write();

                throw;
            }

            return result;
        }

        private static Logger Logger
        {
            // The logger is looked up on every access instead of being cached in a field.
            get { return LogManager.GetCurrentClassLogger(); }
        }

        private string _path;
    }
}
