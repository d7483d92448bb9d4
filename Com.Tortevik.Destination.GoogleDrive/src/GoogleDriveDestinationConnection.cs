/*
 * Opens and closes the Google Drive service connection and manages its OAuth2 tokens. Opening
 * creates a DriveService whose authenticator calls GetAuthorization for its authorization state.
 * GetAuthorization uses the cached state or rebuilds one from tokens saved in the configuration
 * info, forces a refresh, and saves renewed tokens back. CreateAuthorization starts a new consent
 * flow and relies on an OnInitializeAuthorization handler to return the authorized state. One
 * static NativeApplicationClient is shared by all instances. Closing drops the service and cached
 * state, so the next use reloads the tokens from storage.
 */
using System;
using System.Globalization;
using Com.Tortevik.Destination.GoogleDrive.Resources;
using Google.Apis.Authentication.OAuth2;
using Google.Apis.Authentication.OAuth2.DotNetOpenAuth;
using Google.Apis.Drive.v2;
using Google.Apis.Oauth2.v2;
using Google.Apis.Services;
using Google.Apis.Util;
using DotNetOpenAuth.OAuth2;
using Net.Tortevik.Destination.Core;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Back.Tests")]

namespace Com.Tortevik.Destination.GoogleDrive
{
    public class GoogleDriveDestinationConnection : DestinationConnectionBase
    {
        /// <summary>
        /// Volatile, so a thread that skips the lock in Client still sees a fully constructed
        /// instance.
        /// </summary>
        private static volatile NativeApplicationClient _client;
        /// <summary>
        /// Ten-minute threshold passed to RefreshToken when a refresh is not forced.
        /// </summary>
        private static readonly TimeSpan LifeExceed = new TimeSpan(0, 0, 10, 0);
        private static readonly object SyncRoot = new object();

        public GoogleDriveDestinationConnection(IBackupDestination destination)
            : base(destination)
        { }

        protected override void OpenConnection()
        {
            var configuration = GetConfiguration();
            if (configuration.TraceLog)
            {
                Destination.Logger.LogDebug(string.Format("{0} \tOpen connection", Destination.Name));
            }
            DriveService = CreateDriveService();
        }

        protected override void CloseConnection()
        {
            var configuration = GetConfiguration();
            if (configuration.TraceLog)
            {
                Destination.Logger.LogDebug(string.Format("{0} \tClose connection", Destination.Name));
            }
            DriveService = null;
            AuthorizationState = null;
        }

        protected override bool DoGetIsResetConnection()
        {
            return true;
        }

        internal DriveService CreateDriveService()
        {
            var configuration = GetConfiguration();
            if (configuration.TraceLog)
            {
                Destination.Logger.LogDebug(string.Format("{0} \tCreate Google Drive service", Destination.Name));
            }
            // GetAuthorization is the delegate the authenticator calls to obtain the authorization
            // state, so tokens are loaded and refreshed there rather than in this method.
            var authenticator = new OAuth2Authenticator<NativeApplicationClient>(Client, GetAuthorization);
            return new DriveService(new BaseClientService.Initializer {Authenticator = authenticator});
        }

        internal static NativeApplicationClient Client
        {
            get
            {
                // Double-checked creation. The outer check skips the lock once the client exists,
                // and the inner check stops two threads that both passed the outer check from each
                // creating one.
                if (_client == null)
                {
                    lock (SyncRoot)
                    {
                        if (_client == null)
                        {
                            _client = new NativeApplicationClient(GoogleAuthenticationServer.Description, ClientCredentials.ClientId, ClientCredentials.ClientSecret);
                        }
                    }
                }
                return _client;
            }
        }

        /// <summary>
        /// Requests Drive and user-email scopes and passes the consent URI, client and state to
        /// OnInitializeAuthorization subscribers, which must place the authorized state in
        /// args.Result. A null result throws DestinationException. On success the state is cached
        /// and saved, and then the configuration event is raised.
        /// </summary>
        internal IAuthorizationState CreateAuthorization()
        {
            var configuration = GetConfiguration();
            if (configuration.TraceLog)
            {
                Destination.Logger.LogDebug(string.Format("{0} \tCreate authorization", Destination.Name));
            }
            // Set Google Drive scope
            var driveScope = DriveService.Scopes.Drive.GetStringValue();
            var userinfoScope = Oauth2Service.Scopes.UserinfoEmail.GetStringValue();
            // The out-of-band redirect URI of installed-application OAuth2: the authorization code
            // is shown to the user instead of being sent to a local address.
            var state = new AuthorizationState(new[] { driveScope, userinfoScope }){ Callback = new Uri("urn:ietf:wg:oauth:2.0:oob") };
            var client = Client;
            var authUri = client.RequestUserAuthorization(state);

            var args = new InitializeAuthorizationEventArgs(authUri, client, state);
            RaiseOnInitializeAuthorization(args);
            var applicationAuthState = args.Result;
            if (applicationAuthState == null)
            {
                const string message = "Cannot create Google Drive authorization instance";
                var exception = new DestinationException(MessageCodes.InitializationError, message);
                if (configuration.TraceLog)
                {
                    Destination.Logger.LogError(exception);
                }
                throw exception;
            }
            AuthorizationState = applicationAuthState;

            // Tokens are saved before the configuration event fires, so listeners that react to it
            // find them stored.
            SaveAuthorizationState(applicationAuthState);

            configuration.RaiseInitializeAuthorization(EventArgs.Empty);
            return applicationAuthState;
        }

        #region Event OnInitializeAuthorization
        internal event EventHandler<InitializeAuthorizationEventArgs> OnInitializeAuthorization;
        private void RaiseOnInitializeAuthorization(InitializeAuthorizationEventArgs e)
        {
            var handler = OnInitializeAuthorization;
            if (handler != null) handler(this, e);
        }
        #endregion

        #region Authorization states
        /// <summary>
        /// Each token part is stored under its own key in common external data. Dates are written
        /// as year-month-day, "T", hour:minute:second, with no zone. A missing expiry or issue date
        /// leaves the value stored earlier untouched.
        /// </summary>
        private void SaveAuthorizationState(IAuthorizationState authState)
        {
            var configuration = GetConfiguration();
            if (configuration.TraceLog)
            {
                Destination.Logger.LogDebug(string.Format("{0} \tSave authorization state", Destination.Name));
            }
            if (authState == null)
            {
                if (configuration.TraceLog)
                {
                    Destination.Logger.LogWarning(string.Format("{0} \tAuthorization state is null", Destination.Name));
                }
                return;
            }
            IConfigurationInfo<IDestinationConfiguration> info = Destination.Configuration.ConfigurationInfo;
            info.SaveExternalCommonData(GoogleDriveConfigurationInfo.ExternalParamAccessToken, authState.AccessToken);
            if (authState.AccessTokenExpirationUtc != null) info.SaveExternalCommonData(GoogleDriveConfigurationInfo.ExternalParamAccessTokenExpirationUtc, authState.AccessTokenExpirationUtc.Value.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss"));
            if (authState.AccessTokenIssueDateUtc != null) info.SaveExternalCommonData(GoogleDriveConfigurationInfo.ExternalParamAccessTokenIssueDateUtc, authState.AccessTokenIssueDateUtc.Value.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss"));
            info.SaveExternalCommonData(GoogleDriveConfigurationInfo.ExternalParamRefreshToken, authState.RefreshToken);
        }

        /// <summary>
        /// Rebuilds the state from saved tokens. It logs an error whatever the TraceLog setting and
        /// returns null when either the refresh token or the access token is empty. Empty date
        /// strings become null dates, and the result is also cached.
        /// </summary>
        private IAuthorizationState LoadAuthorizationState()
        {
            var configuration = GetConfiguration();
            if (configuration.TraceLog)
            {
                Destination.Logger.LogDebug(string.Format("{0} \tLoad authorization state", Destination.Name));
            }
            IConfigurationInfo<IDestinationConfiguration> info = Destination.Configuration.ConfigurationInfo;
            var refreshToken = info.LoadExternalCommonData(GoogleDriveConfigurationInfo.ExternalParamRefreshToken, string.Empty);
            if (string.IsNullOrEmpty(refreshToken))
            {
                Destination.Logger.LogError(string.Format("{0}: Cannot load refresh token", Destination.Name));
                return null;
            }
            var accessToken = info.LoadExternalCommonData(GoogleDriveConfigurationInfo.ExternalParamAccessToken, string.Empty);
            if (string.IsNullOrEmpty(accessToken))
            {
                Destination.Logger.LogError(string.Format("{0}: Cannot load access token", Destination.Name));
                return null;
            }
            var tokenExpirationTimeUtc = info.LoadExternalCommonData(GoogleDriveConfigurationInfo.ExternalParamAccessTokenExpirationUtc, string.Empty);
            var accessTokenIssueDateUtc = info.LoadExternalCommonData(GoogleDriveConfigurationInfo.ExternalParamAccessTokenIssueDateUtc, string.Empty);

            // Set Google Drive scope
            var driveScope = DriveService.Scopes.Drive.GetStringValue();
            var userinfoScope = Oauth2Service.Scopes.UserinfoEmail.GetStringValue();
            var state = new AuthorizationState(new[] { driveScope, userinfoScope })
            {
                AccessToken = accessToken,
                RefreshToken = refreshToken,
                Callback = new Uri("urn:ietf:wg:oauth:2.0:oob"),
                AccessTokenExpirationUtc = !string.IsNullOrEmpty(tokenExpirationTimeUtc) ? DateTime.Parse(tokenExpirationTimeUtc) : (DateTime?)null,
                AccessTokenIssueDateUtc = !string.IsNullOrEmpty(accessTokenIssueDateUtc) ? DateTime.Parse(accessTokenIssueDateUtc) : (DateTime?)null
            };
            AuthorizationState = state;

            return state;
        }

        /// <summary>
        /// Refreshes the given state, or the loaded one when none is given, and throws when neither
        /// exists. A forced refresh passes the token's full lifetime as the threshold; for example,
        /// an expiry 3600 s after issue gives one hour, and one hour is also the default when
        /// either date is missing. A non-forced refresh passes ten minutes. Returns whether
        /// RefreshToken renewed the token.
        /// </summary>
        private bool RefreshAuthorization(NativeApplicationClient client, IAuthorizationState state, bool forcibly)
        {
            var configuration = GetConfiguration();
            var authState = state ?? LoadAuthorizationState();
            if (authState == null)
            {
                var exception = new InvalidOperationException(LocalStrings.GoogleDriveDestinationNotAuthorized);
                if (configuration.TraceLog)
                {
                    Destination.Logger.LogError(exception);
                }
                throw exception;
            }

            bool updated;
            if (forcibly)
            {
                var lifeTime = authState.AccessTokenExpirationUtc != null && authState.AccessTokenIssueDateUtc != null ? authState.AccessTokenExpirationUtc.Value - authState.AccessTokenIssueDateUtc.Value : new TimeSpan(1, 0, 0);
                updated = client.RefreshToken(authState, lifeTime);
            }
            else
            {
                updated = client.RefreshToken(authState, LifeExceed);
            }
            // Only renewed tokens are saved, but the state is cached either way.
            if (updated)
            {
                if (configuration.TraceLog)
                {
                    Destination.Logger.LogInfo(string.Format("{0} \tThe authorization token was updated. New expiration time is \"{1}\"", Destination.Name, authState.AccessTokenExpirationUtc.HasValue ? authState.AccessTokenExpirationUtc.Value.ToLocalTime().ToString(CultureInfo.InvariantCulture) : "null"));
                }
                SaveAuthorizationState(authState);
            }
            AuthorizationState = authState;
            return updated;
        }

        /// <summary>
        /// When nothing is cached, the null state makes RefreshAuthorization load the saved tokens.
        /// </summary>
        internal bool ForceRefreshAuthorization(bool forcibly)
        {
            return RefreshAuthorization(Client, AuthorizationState, forcibly);
        }

        /// <summary>
        /// Called by the service's authenticator. It always forces a refresh, and the refresh
        /// updates the same state object that is then returned, so the logged expiry is the
        /// refreshed one.
        /// </summary>
        internal IAuthorizationState GetAuthorization(NativeApplicationClient client)
        {
            var configuration = GetConfiguration();
            var state = AuthorizationState ?? LoadAuthorizationState();
            if (state == null)
            {
                throw new InvalidOperationException(LocalStrings.GoogleDriveDestinationNotAuthorized);
            }
            RefreshAuthorization(client, state, true);
            if (configuration.TraceLog)
            {
                var message = state.AccessTokenExpirationUtc != null ? state.AccessTokenExpirationUtc.Value.ToLocalTime().ToString(CultureInfo.InvariantCulture) : "null";
                Destination.Logger.LogDebug(string.Format("{0} \tGetting authorization with expiration time \"{1}\"", Destination.Name, message));
            }
            return state;
        }

        /// <summary>
        /// Cached between calls and cleared by CloseConnection.
        /// </summary>
        internal IAuthorizationState AuthorizationState { get; private set; }
        #endregion

        internal DriveService DriveService { get; private set; }

        private GoogleDriveDestinationConfiguration GetConfiguration()
        {
            return Destination.Configuration as GoogleDriveDestinationConfiguration;
        }
    }
}
