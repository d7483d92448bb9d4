/*
 * Adds an OAuth Bearer Authorization header to RestSharp requests. It reads the token through a
 * callback on every request, so a refreshed token is used without rebuilding the client. If the
 * callback returns null, the request is sent without the header.
 */
using System;
using RestSharp;
using RestSharp.Authenticators;

namespace Net.Tortevik.Destination.Dropbox.Business
{
    public class DropboxAuthenticator : IAuthenticator
    {
        private volatile Func<TokenInfo> _onGetTokenInfo;

        private const string AuthorizationParamName = "Authorization";

        private const string AuthorizationParamValueFormat = "{0} {1}";

        private readonly object _syncRoot;

        public DropboxAuthenticator(Func<TokenInfo> onGetTokenInfo)
        {
            _syncRoot = new object();
            this.OnGetTokenInfo = onGetTokenInfo;
        }

        public Func<TokenInfo> OnGetTokenInfo
        {
            get
            {
                // Double-checked lock on a volatile field. A null callback given to the
                // constructor is replaced on first read by one returning null, so Authenticate
                // never invokes a null delegate.
                if (_onGetTokenInfo == null)
                    lock (_syncRoot)
                        if (_onGetTokenInfo == null)
                            _onGetTokenInfo = () => null;
                return _onGetTokenInfo;
            }
            private set => _onGetTokenInfo = value;
        }

        public void Authenticate(IRestClient client, IRestRequest request)
        {
            var info = OnGetTokenInfo();
            if (info != null)
                request.AddParameter(AuthorizationParamName, string.Format(AuthorizationParamValueFormat, "Bearer", info.AccessToken), ParameterType.HttpHeader);
        }
    }
}
