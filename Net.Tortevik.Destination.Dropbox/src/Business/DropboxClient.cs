/*
 * Holds per-connection state for Dropbox calls. It keeps two lazily built RestClients, one for the
 * API host and one for the content host, each with its own DropboxAuthenticator bound to the same
 * token callback. Request classes take a DropboxClient, choose Client or ContentClient, and use
 * CreateRootFolderParameter to send the root folder selected by RootFolder. The DROPBOX_API_URI
 * and DROPBOX_CONTENT_URI environment variables override the default hosts, and each is read only
 * when its client is first built.
 */
using System;
using RestSharp;

namespace Net.Tortevik.Destination.Dropbox.Business
{
    public class DropboxClient
    {
        private volatile Func<TokenInfo> _onGetTokenInfo;

        private volatile RestClient _client;

        private volatile RestClient _contentClient;

        private readonly object _syncRoot;

        public DropboxClient() => _syncRoot = new object();

        public DropboxClient(Func<TokenInfo> onGetTokenInfo)
            : this() => this.OnGetTokenInfo = onGetTokenInfo;

        public Func<TokenInfo> OnGetTokenInfo
        {
            get
            {
                // A null callback is replaced by one returning null, so the authenticators built
                // below never receive a null delegate.
                if (_onGetTokenInfo == null)
                    lock (_syncRoot)
                        if (_onGetTokenInfo == null)
                            _onGetTokenInfo = () => null;
                return _onGetTokenInfo;
            }
            private set => _onGetTokenInfo = value;
        }

        internal RestClient Client
        {
            get
            {
                // The authenticator captures the callback at creation time. The callback has a
                // private setter used only in the constructor, so it is fixed before either client
                // exists.
                if (_client == null)
                    lock (_syncRoot)
                        if (_client == null)
                            _client = new RestClient(Environment.GetEnvironmentVariable("DROPBOX_API_URI") ?? "https://api.dropbox.com")
                            {
                                Authenticator = new DropboxAuthenticator(OnGetTokenInfo),
                            };
                return _client;
            }
        }

        internal RestClient ContentClient
        {
            get
            {
                if (_contentClient == null)
                    lock (_syncRoot)
                        if (_contentClient == null)
                            _contentClient = new RestClient(Environment.GetEnvironmentVariable("DROPBOX_CONTENT_URI") ?? "https://api-content.dropbox.com")
                            {
                                Authenticator = new DropboxAuthenticator(OnGetTokenInfo),
                            };
                return _contentClient;
            }
        }

        public RootFolder RootFolder
        {
            get;
            set;
        }

        /// <summary>
        /// The default UrlSegment fills a {root} placeholder in a resource path. FileDeleteRequest
        /// passes GetOrPost to send the root as a field instead.
        /// </summary>
        internal Parameter CreateRootFolderParameter(ParameterType type = ParameterType.UrlSegment)
            => new Parameter("root", ServiceConnection.GetRootFolderName(this.RootFolder), type);

        /// <summary>
        /// Used in the request classes' debug log lines, for example Dropbox:X when RootFolder is
        /// X.
        /// </summary>
        public override string ToString() => $"Dropbox:{this.RootFolder}";
    }
}
