/*
 * Entry object for the Box API. It holds the callback that supplies an AuthToken and lazily
 * creates, once per instance, the RestSharp clients for the API and upload hosts. Each lazy field
 * uses double-checked locking on one shared lock object, with volatile fields so a thread outside
 * the lock sees a fully built value. The token callback is invoked per request, while the user
 * record is fetched once and cached.
 */
using System;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Net.Tortevik.Destination.Boxcom.Business
{
    public class Provider
    {
        internal const String ApiUri = "https://api.box.com/2.0";
        internal const String UploadUri = "https://upload.box.com/api/2.0";

        /// <summary>
        /// The upload address: BOXCOM_UPLOAD_URI when set, else UploadUri.
        /// </summary>
        internal static String UploadAddress
        {
            // The environment is read on each access, but BoxFileInfo and its request creator read
            // it only once, so for them only the value present at their first use counts.
            get { return Environment.GetEnvironmentVariable("BOXCOM_UPLOAD_URI") ?? UploadUri; }
        }

        private volatile BoxUserInfo _userInfo;

        /// <summary>
        /// Public and settable; it is invoked for each request, so it decides which token each call
        /// uses.
        /// </summary>
        public Func<AuthToken> OnGetAuthToken;

        private volatile RestClient _restClient;
        private volatile RestClient _uploadClient;
        private readonly Object _syncRoot;

        public Provider(Func<AuthToken> onGetAuthToken)
        {
            _syncRoot = new Object();

            OnGetAuthToken = onGetAuthToken;
        }

        /// <summary>
        /// Fetched once per Provider and kept for its lifetime, even if later tokens differ.
        /// </summary>
        public BoxUserInfo GetUserInfo()
        {
            if (_userInfo == null)
            {
                RestClient client = RestClient;
                lock (_syncRoot)
                {
                    if (_userInfo == null)
                    {
                        AuthToken authToken = OnGetAuthToken();
                        _userInfo = BoxUserInfo.RequestInstance(client, authToken);
                    }
                }
            }

            return _userInfo;
        }

        public BoxFolderInfo RequestFolderInfo(String folderId, int limit = 100, int offset = 0)
        {
            AuthToken authToken = OnGetAuthToken();
            BoxFolderInfo folder = BoxFolderInfo.RequestInstance(RestClient, authToken, folderId, limit, offset);
            return folder;
        }

        internal RestClient RestClient
        {
            get
            {
                // BOXCOM_API_URI replaces the default API base when it is set.
                if (_restClient == null)
                    lock (_syncRoot)
                    {
                        if (_restClient == null)
                            _restClient = new RestClient(Environment.GetEnvironmentVariable("BOXCOM_API_URI") ?? ApiUri);
                    }

                return _restClient;
            }
        }

        internal RestClient UploadClient
        {
            get
            {
                if (_uploadClient == null)
                    lock (_syncRoot)
                    {
                        if (_uploadClient == null)
                            _uploadClient = new RestClient(UploadAddress);
                    }

                return _uploadClient;
            }
        }
    }
}
