/*
 * Tracks whether a OneDrive destination is set up and caches the signed-in user's profile. The
 * base class hands over the configuration through SetConfiguration and releases it through
 * DropConfiguration, which attach and detach the Path-change and authorization handlers. Both
 * handlers update IsSet. The destination counts as set when an access token is stored in external
 * common data or a non-empty path exists. GetUserInfo fetches the profile once through a Provider
 * and keeps it in a volatile field guarded by _syncRoot, and SetUserInfo replaces or clears that
 * cache.
 */
using System;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.SkyDrive.Business;

namespace Net.Tortevik.Destination.SkyDrive
{
    /// <summary>
    /// Representation of external configuration.
    /// </summary>
    public class SkyDriveConfigurationInfo : ConfigurationInfoBase<SkyDriveDestinationConfiguration>
    {
        internal const string ClientId = "YOUR_CLIENT_ID";
        
        internal const string ClientSecret= "YOUR_CLIENT_SECRET";

        internal const string Scope = "wl.basic%20wl.skydrive%20wl.offline_access%20wl.skydrive_update";

        internal const string RedirectUri = "https://backup-app.example/oauth/skydrive";

        /// <summary>
        /// Access tokens with less than 15 minutes left before expiry get refreshed; both
        /// SkyDriveDestinationConfiguration.GetAuthInfo and
        /// SkyDriveDestinationConnection.GetAuthInfo compare against this margin.
        /// </summary>
        public static readonly TimeSpan RefreshTokenTimeAlert = new TimeSpan(0, 0, 15, 0);

        /// <summary>
        /// Creates an instance of <see cref="SkyDriveConfigurationInfo"/> class.
        /// </summary>
        /// <param name="configuration">An associated OneDrive destination configuration.</param>
        public SkyDriveConfigurationInfo(SkyDriveDestinationConfiguration configuration)
            : base(configuration)
        {
            _syncRoot = new object();
        }
        
        protected override long? DoGetMaxFileSize()
        {
            // 104857600 bytes is 100 × 1024 × 1024, a 100 MiB cap reported to the base class.
            return 104857600L;
        }

        protected override void SetConfiguration(IDestinationConfiguration configuration)
        {
            configuration.PropertyChanged += ConfigurationPropertyChanged;
            var cfg = configuration as SkyDriveDestinationConfiguration;
            // IsSet is evaluated at once, so a configuration that already holds a token or a path
            // counts as set without waiting for an event.
            IsSet = EvaluateIsSet(cfg);
            cfg.InitializeAuthorization += OnInitializeAuthorization;
        }

        protected override void DropConfiguration(IDestinationConfiguration configuration)
        {
            configuration.PropertyChanged -= ConfigurationPropertyChanged;
            var cfg = configuration as SkyDriveDestinationConfiguration;
            cfg.InitializeAuthorization -= OnInitializeAuthorization;
        }

        private void ConfigurationPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Path")
            {
                var cfg = sender as SkyDriveDestinationConfiguration;
                IsSet = EvaluateIsSet(cfg);
            }
        }

        private void OnInitializeAuthorization(object sender, EventArgs e)
        {
            // Completed authorization marks the destination as set even when no path has been
            // chosen yet.
            IsSet = true;
        }

        private bool EvaluateIsSet(SkyDriveDestinationConfiguration configuration)
        {
            // Any exception from reading the stored token or the path is swallowed and reported as
            // not set.
            try
            {
                return IsAuthorized() || !string.IsNullOrEmpty(configuration.Path);
            }
            catch (Exception)
            {
            }

            return false;
        }
        
        public bool IsAuthorized()
        {
            // Only the presence of the stored access-token entry is checked; its expiry is not
            // examined here.
            return ExistsExternalCommonData(ExternalParamAccessToken);
        }
        
        public SkyDriveUserInfo GetUserInfo()
        {
            if (_userInfo == null)
            {
                // Getting the token may refresh and save it, so it happens outside the lock; the
                // second null check inside the lock lets only one thread build the provider and
                // store the profile, even if several fetched tokens.
                var authToken = Configuration.GetAuthInfo();
                lock (_syncRoot)
                {
                    if (_userInfo == null)
                    {
                        // The provider's token delegate returns this one captured token rather
                        // than asking for a fresh one on each call.
                        var provider = new Provider(() => authToken);
                        _userInfo = provider.UserInfo;
                    }
                }
            }

            return _userInfo;
        }

        internal bool IsUserInfoDefined
        {
            get { return _userInfo != null; }
        }
        
        internal void SetUserInfo(SkyDriveUserInfo userInfo)
        {
            lock (_syncRoot)
            {
                _userInfo = userInfo;
            }
        }

        internal const string ExternalParamAccessToken = "Info.AccessToken";

        internal const string ExternalParamRefreshToken = "Info.RefreshToken";

        internal const string ExternalParamTokenType = "Info.TokenType";
        
        internal const string ExternalParamAccessTokenIssueDateUtc = "Info.AccessTokenIssueDateUtc";

        internal const string ExternalParamAccessTokenExpirationUtc = "Info.AccessTokenExpirationUtc";

        internal const string ExternalParamAuthenticationToken = "Info.AuthenticationToken";

        internal const string ExternalParamOneDriveApiType = "Info.ApiType";

        /// <summary>
        /// Volatile so that the unlocked first check in GetUserInfo and IsUserInfoDefined see
        /// writes other threads made under the lock.
        /// </summary>
        private volatile SkyDriveUserInfo _userInfo;

        private readonly object _syncRoot;
    }
}
