/*
 * Decides whether a destination configuration counts as set and caches the account's user info.
 * When a configuration is attached, the class subscribes to its property changes and its
 * authorization event; it recomputes IsSet when Path changes and forces it true once authorization
 * is initialized. DropConfiguration removes both handlers. User info is fetched lazily through a
 * Provider built from the configuration's auth token, and it is shared across threads behind a
 * lock.
 */
using System;
using System.ComponentModel;
using Net.Tortevik.Destination.Boxcom.Business;
using Net.Tortevik.Destination.Core;

namespace Net.Tortevik.Destination.Boxcom {
    public class BoxcomConfigurationInfo : ConfigurationInfoBase<BoxcomDestinationConfiguration> {
        /// <summary>
        /// Margin before access-token expiry at which the connection refreshes the token. For
        /// example, a token expiring 10 minutes from now is refreshed, but one expiring in 20
        /// minutes is not.
        /// </summary>
        public static readonly TimeSpan RefreshTokenTimeAlert = new TimeSpan(0, 15, 0);
        /// <summary>
        /// 100 * 1,048,576 = 104,857,600 bytes.
        /// </summary>
        public const Int64 DefaultMaxFileSize = 100 * Mb;

        internal const String ApiKey = "YOUR_API_KEY";
        internal const String ClientId = "YOUR_CLIENT_ID";
        internal const String ClientSecret = "YOUR_CLIENT_SECRET";

        /// <summary>
        /// Keys for token data held as external common data; in this class only the access-token
        /// key is read, by IsAuthorized.
        /// </summary>
        internal const String ExternalParamAccessToken = "Info.AccessToken";
        internal const String ExternalParamRefreshToken = "Info.RefreshToken";
        internal const String ExternalParamAccessTokenExpirationUtc = "Info.AccessTokenExpirationUtc";
        internal const String ExternalParamAccessTokenIssueDateUtc = "Info.AccessTokenIssueDateUtc";

        internal const Int32 Mb = 1024 * 1024;

        private Int64? _maxFileSize;
        /// <summary>
        /// Volatile so that the unlocked first check in GetUserInfo sees a value assigned under the
        /// lock by another thread.
        /// </summary>
        private volatile BoxUserInfo _userInfo;
        private readonly Object _syncRoot;

        public BoxcomConfigurationInfo(BoxcomDestinationConfiguration configuration)
            : base(configuration) {
            _syncRoot = new Object();
        }


        protected override void DoSetMaxFileSize(Int64? value) {
            _maxFileSize = value;
        }

        protected override Int64? DoGetMaxFileSize() {
            return _maxFileSize;
        }

        /// <summary>
        /// Goes through the base-class MaxFileSize property rather than writing the field directly.
        /// </summary>
        internal void SetMaxFileSize(Int64? value) {
            MaxFileSize = value;
        }

        protected override void SetConfiguration(IDestinationConfiguration configuration) {
            ((INotifyPropertyChanged) configuration).PropertyChanged += ConfigurationPropertyChanged;
            var cfg = configuration as BoxcomDestinationConfiguration;
            IsSet = EvaluateIsSet(cfg);
            // Lets an authorization done through the configuration mark this info as set without
            // waiting for a Path change.
            cfg.InitializeAuthorization += OnInitializeAuthorization;
        }

        protected override void DropConfiguration(IDestinationConfiguration configuration) {
            ((INotifyPropertyChanged) configuration).PropertyChanged -= ConfigurationPropertyChanged;
            var cfg = configuration as BoxcomDestinationConfiguration;
            cfg.InitializeAuthorization -= OnInitializeAuthorization;
        }

        private void ConfigurationPropertyChanged(Object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == "Path") {
                var cfg = sender as BoxcomDestinationConfiguration;
                IsSet = EvaluateIsSet(cfg);
            }
        }

        private void OnInitializeAuthorization(Object sender, EventArgs e) {
            // Authorization alone is enough to count as set, even with an empty Path.
            IsSet = true;
        }

        /// <summary>
        /// Set means an access token is stored or a non-empty Path exists; any exception during the
        /// check yields false instead of propagating.
        /// </summary>
        private Boolean EvaluateIsSet(BoxcomDestinationConfiguration configuration) {
            try {
                return IsAuthorized() || !String.IsNullOrEmpty(configuration.Path);
            } catch (Exception) {
                return false;
            }
        }

        internal Boolean IsAuthorized() {
            return ExistsExternalCommonData(ExternalParamAccessToken);
        }

        public BoxUserInfo GetUserInfo() {
            // Double-checked: the token is read outside the lock, but only the first caller to
            // enter the lock asks the provider, and later callers reuse the cached result.
            if (_userInfo == null) {
                AuthToken authToken = Configuration.GetAuthToken();
                lock (_syncRoot) {
                    if (_userInfo == null) {
                        var provider = new Provider(() => authToken);
                        _userInfo = provider.GetUserInfo();
                    }
                }
            }
            return _userInfo;
        }

        /// <summary>
        /// Replacing the info, or clearing it with null, makes the next GetUserInfo return the new
        /// value or query again.
        /// </summary>
        internal void SetUserInfo(BoxUserInfo userInfo) {
            lock (_syncRoot) {
                _userInfo = userInfo;
            }
        }

        internal bool IsUserInfoDefined {
            get { return _userInfo != null; }
        }
    }
}
