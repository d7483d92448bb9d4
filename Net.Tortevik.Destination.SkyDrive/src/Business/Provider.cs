/*
 * Sends REST requests to the Live or Graph API. It picks the base URL from the API type of the
 * token and adds the token's access token as a bearer header. The user info is fetched lazily on
 * first read under a lock and then kept for the life of the instance.
 */
using System;
using RestSharp;

namespace Net.Tortevik.Destination.SkyDrive.Business
{
    /// <summary>
    /// Entry point to the service. A token is asked for from OnGetAuthInfo on every call, so the
    /// caller owns refresh; its API type picks the service.
    /// </summary>
    public class Provider
    {
        internal const string LiveApiUri = "https://apis.live.net/v5.0";
        internal const string GraphApiUri = "https://graph.microsoft.com/v1.0";

        /// <summary>
        /// Marked volatile so that the unlocked first check in UserInfo sees a fully assigned
        /// instance.
        /// </summary>
        private volatile SkyDriveUserInfo _userInfo;

        public Func<AuthInfo> OnGetAuthInfo;

        private readonly object _syncRoot;

        public Provider(Func<AuthInfo> onGetAuthInfo)
        {
            _syncRoot = new object();

            OnGetAuthInfo = onGetAuthInfo;
        }

        public SkyDriveUserInfo UserInfo
        {
            get
            {
                if (_userInfo == null)
                {
                    lock (_syncRoot)
                    {
                        // This second check inside the lock stops a thread that waited on the lock
                        // from requesting the user info again.
                        if (_userInfo == null)
                        {
                            // If the request throws, the field stays null, so the next read tries
                            // again.
                            _userInfo = SkyDriveUserInfo.RequestInstance(this, OnGetAuthInfo());
                        }
                    }
                }

                return _userInfo;
            }
        }

        public static string GetUserAgent()
        {
            return "Net.Tortevik.Destination.SkyDrive/" + typeof (Provider).Assembly.GetName().Version;
        }

        internal IRestResponse Execute(IRestRequest request)
        {
            return Execute(request, OnGetAuthInfo());
        }

        /// <summary>
        /// Sends the request to the API the token belongs to, signed with the token.
        /// </summary>
        internal IRestResponse Execute(IRestRequest request, AuthInfo authInfo)
        {
            // An environment variable, when set, takes the place of the default API base URL.
            var restClient = new RestClient(authInfo.OneDriveApiType == OneDriveApiType.Live
                                                ? Environment.GetEnvironmentVariable("SKYDRIVE_LIVE_API_URI") ?? LiveApiUri
                                                : Environment.GetEnvironmentVariable("SKYDRIVE_GRAPH_API_URI") ?? GraphApiUri)
                                 {
                                     UserAgent = GetUserAgent()
                                 };
            // The header is added to the given request object itself.
            request.AddParameter(new Parameter("Authorization", string.Format("Bearer {0}", authInfo.AccessToken), ParameterType.HttpHeader));
            return restClient.Execute(request);
        }
    }
}
