/*
 * Keeps the Box destination's path and size limit and stores the access and refresh tokens in four
 * external common data entries of its BoxcomConfigurationInfo, reading them back when asked.
 * GetAuthToken loads the stored pair, returns null if either token is missing, and otherwise
 * refreshes and saves it under a lock when expiry is close. The factory overrides create the info
 * object, destination, settings control and clone, and CopyTo fills a clone.
 * RaiseInitializeAuthorization clears cached user info before notifying subscribers, which in this
 * document are the info object and the destination.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using Newtonsoft.Json.Linq;
using Net.Tortevik.Destination.Boxcom.Business;
using Net.Tortevik.Destination.Boxcom.Controls;
using Net.Tortevik.Destination.Boxcom.Resources;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Settings.Defaults;

namespace Net.Tortevik.Destination.Boxcom {
    public class BoxcomDestinationConfiguration : DestinationConfigurationBase {
        private string _path;
        /// <summary>
        /// Guards the token refresh in GetAuthToken. It is a separate lock from the one in
        /// BoxcomConfigurationInfo, so GetUserInfo can call GetAuthToken before taking its own
        /// lock.
        /// </summary>
        private readonly Object _syncRoot;

        #region Construction

        public BoxcomDestinationConfiguration() {
            _syncRoot = new Object();
            InitializeInstance(this);
        }

        /// <summary>
        /// Used for clones; it skips InitializeInstance, so path and size limit stay unset until
        /// CopyTo fills them.
        /// </summary>
        public BoxcomDestinationConfiguration(Guid destinationId) {
            _syncRoot = new Object();
            DestinationId = destinationId;
        }

        private static void InitializeInstance(BoxcomDestinationConfiguration configuration) {
            configuration._path = string.Empty;
            // The default limit is written through the info object, not this class's MaxFileSize
            // setter, so construction raises no MaxFileSize change here. The cast relies on
            // DoCreateConfigurationInfo returning a BoxcomConfigurationInfo.
            var info = (BoxcomConfigurationInfo) configuration.ConfigurationInfo;
            info.SetMaxFileSize(BoxcomConfigurationInfo.DefaultMaxFileSize);
        }

        #endregion

        #region Properties

        [XmlAttribute("Path")]
        public string Path {
            get { return _path; }
            set {
                // Only a real change raises "Path". BoxcomConfigurationInfo listens for it to
                // re-evaluate IsSet, and BoxcomDestination listens to refresh its status text, so
                // setting the same value again does nothing.
                if (_path != value) {
                    _path = value;
					RaisePropertyChanged("Path");
                }
            }
        }

        /// <summary>
        /// 104857600 matches DefaultMaxFileSize (100 MB).
        /// </summary>
        [DefaultConfiguration("MaxFileSize", DefaultValue = "104857600")]
        [XmlAttribute("MaxFileSize")]
        public Int64? MaxFileSize {
            // Can be null after zero was set, or on a clone before CopyTo runs.
            get { return ConfigurationInfo.MaxFileSize; }
            set {
                var info = (BoxcomConfigurationInfo)ConfigurationInfo;
                if (info.MaxFileSize != value) {
                    // Zero is stored as null, meaning no limit is set; the change check compares
                    // the raw value, so setting zero again when null still raises a change.
                    info.SetMaxFileSize(value != 0 ? value : null);
					RaisePropertyChanged("MaxFileSize");
                }
            }
        }

        #endregion

        public override String Name {
            get { return LocalStrings.BoxcomConfigurationName; }
        }

        #region Overrides

        protected override IConfigurationInfo<IDestinationConfiguration> DoCreateConfigurationInfo() {
            var result = new BoxcomConfigurationInfo(this);
            return result;
        }

        protected override IBackupDestination DoCreateDestination() {
            var result = new BoxcomDestination {Configuration = this};
            return result;
        }

        protected override Control CreateConfigurationControl() {
            var result = new BoxcomConfigurationControl();
            return result;
        }

        #endregion

        protected override DestinationConfigurationBase CreateClone() {
            var result = new BoxcomDestinationConfiguration(DestinationId);
            return result;
        }

        /// <summary>
        /// Cached user info is copied only when present, so cloning never makes a remote call.
        /// </summary>
        public override void CopyTo(IDestinationConfiguration configuration) {
            base.CopyTo(configuration);
            // Precondition: the target is a BoxcomDestinationConfiguration, since the as-cast
            // result is used without a null check.
            var cfg = configuration as BoxcomDestinationConfiguration;
            cfg.Path = Path;
            // Copying goes through the property, so a null limit copied onto a target whose limit
            // is already null raises no change.
            cfg.MaxFileSize = MaxFileSize;
            var info=(BoxcomConfigurationInfo)cfg.ConfigurationInfo;
            if (((BoxcomConfigurationInfo)ConfigurationInfo).IsUserInfoDefined) {
                info.SetUserInfo(((BoxcomConfigurationInfo)ConfigurationInfo).GetUserInfo());
            }
        }

        internal AuthToken SaveAuthToken(JObject data) {
            // The token is saved before it is returned, so a later LoadAuthToken reads the same
            // values.
            var result = new AuthToken(data);
            SaveAuthToken(result);
            return result;
        }

        internal void SaveAuthToken(AuthToken authToken) {
            IConfigurationInfo<IDestinationConfiguration> info = ConfigurationInfo;
            // IsAuthorized checks only this access-token key, so saving any token, even a
            // short-lived one, marks the destination as authorized.
            info.SaveExternalCommonData(BoxcomConfigurationInfo.ExternalParamAccessToken, authToken.AccessToken);
            info.SaveExternalCommonData(BoxcomConfigurationInfo.ExternalParamRefreshToken, authToken.RefreshToken);
            // Dates are stored in a fixed sortable format without zone; LoadAuthToken parses them
            // back as the UTC values.
            info.SaveExternalCommonData(BoxcomConfigurationInfo.ExternalParamAccessTokenIssueDateUtc, authToken.AccessTokenIssueDateUtc.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss"));
            // The format drops fractional seconds, so a reloaded expiry can be up to one second
            // earlier than the original.
            info.SaveExternalCommonData(BoxcomConfigurationInfo.ExternalParamAccessTokenExpirationUtc, authToken.AccessTokenExpirationUtc.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss"));
        }

        /// <summary>
        /// Returns null when no complete token pair is stored; refreshes and saves the token when
        /// it expires within RefreshTokenTimeAlert.
        /// </summary>
        internal AuthToken GetAuthToken() {
            AuthToken result = LoadAuthToken();
            if (result != null) {
                // A token missing either string counts as absent, because without a refresh token
                // it could not be renewed.
                if (String.IsNullOrEmpty(result.AccessToken) ||
                    String.IsNullOrEmpty(result.RefreshToken)) {
                    result = null;
                } else {
                    // Example: an expiry 10 minutes away gives 10 < 15, so a refresh follows; 20
                    // minutes away returns the loaded token unchanged.
                    var timeTillTokenExpires = result.AccessTokenExpirationUtc - DateTime.UtcNow;
                    if (timeTillTokenExpires < BoxcomConfigurationInfo.RefreshTokenTimeAlert) {
                        // The stored token is reread under the lock so that only one caller
                        // refreshes; others see the token already saved.
                        lock (_syncRoot) {
                            result = LoadAuthToken();
                            if (result != null) {
                                // The time is measured again because another caller may have saved
                                // a fresh token while this one waited for the lock.
                                timeTillTokenExpires = result.AccessTokenExpirationUtc - DateTime.UtcNow;    
                                if (timeTillTokenExpires < BoxcomConfigurationInfo.RefreshTokenTimeAlert) {
                                    // The refreshed token is saved at once, still under the lock,
                                    // so any caller waiting on the lock rereads the new expiry and
                                    // skips its own refresh.
                                    result = AuthToken.RequestRefresh(result);
                                    SaveAuthToken(result);
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Missing values load as empty strings, and missing or unparsable dates as
        /// DateTime.MinValue, which makes the token look expired.
        /// </summary>
        private AuthToken LoadAuthToken() {
            IConfigurationInfo<IDestinationConfiguration> info = ConfigurationInfo;

            String accessToken = info.LoadExternalCommonData(BoxcomConfigurationInfo.ExternalParamAccessToken, String.Empty);
            String refreshToken = info.LoadExternalCommonData(BoxcomConfigurationInfo.ExternalParamRefreshToken, String.Empty);
            String strAccessTokenIssueDateUtc = info.LoadExternalCommonData(BoxcomConfigurationInfo.ExternalParamAccessTokenIssueDateUtc, String.Empty);
            String strAccessTokenExpirationUtc = info.LoadExternalCommonData(BoxcomConfigurationInfo.ExternalParamAccessTokenExpirationUtc, String.Empty);

            DateTime accessTokenIssueDateUtc;
            // A parsed date has unspecified kind. Subtracting it from DateTime.UtcNow ignores
            // kind, so it acts as UTC because SaveAuthToken wrote UTC values.
            if (String.IsNullOrEmpty(strAccessTokenIssueDateUtc)) {
                accessTokenIssueDateUtc = DateTime.MinValue;
            } else if (!DateTime.TryParse(strAccessTokenIssueDateUtc, out accessTokenIssueDateUtc)) {
                accessTokenIssueDateUtc = DateTime.MinValue;
            }
            DateTime accessTokenExpirationUtc;
            if (string.IsNullOrEmpty(strAccessTokenExpirationUtc)) {
                accessTokenExpirationUtc = DateTime.MinValue;
            } else if (!DateTime.TryParse(strAccessTokenExpirationUtc, out accessTokenExpirationUtc)) {
                accessTokenExpirationUtc = DateTime.MinValue;
            }

            // A new object is returned even when nothing is stored. GetAuthToken then rejects it
            // by its empty token strings.
            var result = new AuthToken {
                AccessToken = accessToken,
                RefreshToken = refreshToken,
                AccessTokenIssueDateUtc = accessTokenIssueDateUtc,
                AccessTokenExpirationUtc = accessTokenExpirationUtc
            };
            return result;
        }

        #region InitializeAuthorization

        /// <summary>
        /// Raised only through RaiseInitializeAuthorization. BoxcomConfigurationInfo sets IsSet on
        /// it, and BoxcomDestination refreshes its text and checks consistency.
        /// </summary>
        internal event EventHandler<EventArgs> InitializeAuthorization;

        internal void RaiseInitializeAuthorization(EventArgs e) {
            var configurationInfo = (BoxcomConfigurationInfo)ConfigurationInfo;
            // Cached user info is dropped before handlers run so that they look up the newly
            // signed-in user.
            configurationInfo.SetUserInfo(null);

            // The delegate is copied to a local so that a handler removed between the null check
            // and the call cannot cause a null invocation.
            EventHandler<EventArgs> eh = InitializeAuthorization;
            if (eh != null) {
                eh(this, e);
            }
        }

        #endregion
    }
}
