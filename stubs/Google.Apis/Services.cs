// Stand-in for the old Google API client core: the service base, its initializer and the authenticator it
// carries, as the Google Drive destination calls them.
using System.Net;
using Google.Apis.Authentication;

namespace Google.Apis.Authentication
{
    /// <summary>
    /// Adds the credentials to each request a service sends.
    /// </summary>
    public interface IAuthenticator
    {
        void ApplyAuthenticationToRequest(HttpWebRequest request);
    }
}

namespace Google.Apis.Services
{
    /// <summary>
    /// A service at a base address; its requests carry the initializer's authenticator.
    /// </summary>
    public abstract class BaseClientService
    {
        public class Initializer
        {
            public IAuthenticator Authenticator { get; set; }
        }

        protected BaseClientService(Initializer initializer)
        {
            Authenticator = initializer.Authenticator;
        }

        public IAuthenticator Authenticator { get; private set; }

        /// <summary>
        /// The address the requests' paths are relative to (ends with '/').
        /// </summary>
        public abstract string BaseUri { get; }
    }
}
