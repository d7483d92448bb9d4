/*
 * Decides whether a Google Drive destination is ready to use, fetches and caches the signed-in
 * user's profile, and stores a maximum file size. SetConfiguration attaches handlers to the
 * configuration's PropertyChanged and InitializeAuthorization events, and DropConfiguration
 * detaches them. A new authorization clears the cached profile and recomputes IsSet, and a Path
 * change also recomputes IsSet. The Userinfo getter fetches the profile lazily through an OAuth2
 * service, only when an access token is stored, and caches both successful and failed results.
 */
using System;
using System.ComponentModel;
using Net.Tortevik.Destination.Core;
using Google.Apis.Authentication.OAuth2.DotNetOpenAuth;
using Google.Apis.Authentication.OAuth2;
using Google.Apis.Services;
using Google.Apis.Oauth2.v2;

namespace Com.Tortevik.Destination.GoogleDrive
{
    public class GoogleDriveConfigurationInfo : ConfigurationInfoBase<GoogleDriveDestinationConfiguration>
    {
        /// <summary>
        /// Keys for token data kept in external common data; IsAuthorized looks only at the access
        /// token key.
        /// </summary>
        internal const string ExternalParamAccessToken = "Info.AccessToken";
        internal const string ExternalParamRefreshToken = "Info.RefreshToken";
        internal const string ExternalParamAccessTokenExpirationUtc = "Info.AccessTokenExpirationUtc";
        internal const string ExternalParamAccessTokenIssueDateUtc = "Info.AccessTokenIssueDateUtc";
        /// <summary>
        /// MinimumChunkSize is 262,144 bytes and Mb is 1,048,576 bytes.
        /// </summary>
        public const int MinimumChunkSize = 256 * 1024; // 256 kb
		internal const int Mb = 1024 * 1024;

        /// <summary>
        /// Volatile so the unlocked null check in the Userinfo getter sees a value that another
        /// thread stored under the lock.
        /// </summary>
        private volatile UserinfoData _userinfo;
		private long? _maxFileSize;
        private readonly object _syncRoot = new object();

        public GoogleDriveConfigurationInfo(GoogleDriveDestinationConfiguration configuration) : base(configuration) { }

		protected override void SetConfiguration(IDestinationConfiguration configuration)
        {
            // Expects a GoogleDriveDestinationConfiguration. DropConfiguration must receive this
            // same instance to detach these handlers.
            GoogleDriveDestinationConfiguration gdConfiguration = configuration as GoogleDriveDestinationConfiguration;
            gdConfiguration.PropertyChanged += this.OnConfigurationPropertyChanged;
			gdConfiguration.InitializeAuthorization += this.OnInitializeAuthorization;
            this.IsSet = this.EvaluateIsSet(gdConfiguration);
        }

		protected override void DropConfiguration(IDestinationConfiguration configuration)
        {
            GoogleDriveDestinationConfiguration gdConfiguration = configuration as GoogleDriveDestinationConfiguration;
            gdConfiguration.PropertyChanged -= this.OnConfigurationPropertyChanged;
			gdConfiguration.InitializeAuthorization -= this.OnInitializeAuthorization;
        }

        internal UserinfoData Userinfo
        {
            get
            {
                // Double-checked locking: the lock is taken only while nothing is cached, and the
                // second check inside it stops two threads from both fetching.
                if (_userinfo == null)
                {
                    lock (_syncRoot)
                    {
                        if (_userinfo == null)
                        {
                            // Without a stored access token nothing is cached and null is
                            // returned, so the next read tries again.
                            if (this.IsAuthorized())
                            {
                                // A destination is created only to borrow its connection's
                                // GetAuthorization, which the authenticator uses to supply tokens.
                                IBackupDestination backupDestination = this.Configuration.CreateDestination();
                                GoogleDriveDestinationConnection connection = backupDestination.Connection as GoogleDriveDestinationConnection;
                                NativeApplicationClient client = new NativeApplicationClient(
									GoogleAuthenticationServer.Description,
									ClientCredentials.ClientId,
									ClientCredentials.ClientSecret);
								OAuth2Authenticator<NativeApplicationClient> authenticator = new OAuth2Authenticator<NativeApplicationClient>(client, connection.GetAuthorization);
                                Oauth2Service oauth = new Oauth2Service(
								    new BaseClientService.Initializer()
								    {
									    Authenticator = authenticator
									});
								UserinfoResource.GetRequest request = oauth.Userinfo.Get();
								UserinfoData userinfoData = new UserinfoData();
								// A failed fetch is stored in Error instead of being thrown. The
								// failure stays cached until UpdateUserinfo or the setter clears
								// it.
								try
								{
								    userinfoData.Userinfo = request.Fetch();
								}
								catch (Exception ex)
								{
								    userinfoData.Error = ex;
								}
								_userinfo = userinfoData;
                                // Set to true whenever a UserinfoData is cached, even one that
                                // holds only an error.
                                this.IsUserinfoUpdated = true;
                            }
                            else
                            {
                                this.IsUserinfoUpdated = false;
                            }
                        }
                    }
                }
                return _userinfo;
            }
            set
            {
                // Reference comparison, so PropertyChanged is raised only on a real change;
                // assigning null makes the next read fetch again.
                if (_userinfo != value)
                {
                    _userinfo = value;
                    this.IsUserinfoUpdated = _userinfo != null;
                    this.RaisePropertyChanged("Userinfo");
                }
            }
        }

        internal bool IsUserinfoUpdated { get; set; }
        internal void UpdateUserinfo()
        {
            // Clears the field directly, bypassing the setter, so no PropertyChanged is raised
            // before the getter fetches a fresh profile.
            _userinfo = null;
            this.IsUserinfoUpdated = false;
            _userinfo = this.Userinfo;
        }

        internal bool IsAuthorized()
        {
            return this.ExistsExternalCommonData(ExternalParamAccessToken);
        }

        private void OnInitializeAuthorization(object sender, EventArgs e)
        {
            // Going through the setter raises PropertyChanged and drops the old account's profile,
            // so the next read fetches the new one.
            this.Userinfo = null;
            this.IsSet = this.EvaluateIsSet(this.Configuration);
        }

        private void OnConfigurationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Path is the only configuration property that affects IsSet.
            if (e.PropertyName == "Path")
            {
                this.IsSet = this.EvaluateIsSet(this.Configuration);
            }
        }

        private bool EvaluateIsSet(GoogleDriveDestinationConfiguration configuration)
        {
            try
            {
                // Ready when authorized or when a non-empty path is set; any exception counts as
                // not ready.
                return this.IsAuthorized() || !string.IsNullOrEmpty(configuration.Path);
            }
            catch (Exception)
            {
                return false;
            }
        }

        internal void SetMaxFileSize(long? value)
        {
            // Assigns the inherited MaxFileSize property instead of writing _maxFileSize directly.
            this.MaxFileSize = value;
        }

        protected override long? DoGetMaxFileSize()
        {
            return _maxFileSize;
        }

        protected override void DoSetMaxFileSize(long? value)
        {
            _maxFileSize = value;
        }
    }
}
