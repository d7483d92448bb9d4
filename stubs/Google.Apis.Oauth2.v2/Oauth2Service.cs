// Stand-in for the old Google.Apis.Oauth2.v2 client: the signed-in user's profile, as the Google Drive
// destination reads it.
using System;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;
using Newtonsoft.Json;

namespace Google.Apis.Oauth2.v2.Data
{
    /// <summary>
    /// Only id, email and name are kept; the library's Userinfo also has fields such as given_name
    /// and picture, which this stub drops.
    /// </summary>
    public class Userinfo
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("email")] public string Email { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
    }
}

namespace Google.Apis.Oauth2.v2
{
    public class Oauth2Service : BaseClientService
    {
        public enum Scopes
        {
            [StringValue("https://www.googleapis.com/auth/userinfo.email")]
            UserinfoEmail
        }

        public Oauth2Service(Initializer initializer)
            : base(initializer)
        {
            Userinfo = new UserinfoResource(this);
        }

        public UserinfoResource Userinfo { get; private set; }

        /// <summary>
        /// The OAuth 2 API; GOOGLEDRIVE_OAUTH2_URI replaces it when set.
        /// </summary>
        public override string BaseUri
        {
            get { return Environment.GetEnvironmentVariable("GOOGLEDRIVE_OAUTH2_URI") ?? "https://www.googleapis.com/oauth2/v2/"; }
        }
    }

    public class UserinfoResource
    {
        private readonly Oauth2Service _service;

        public UserinfoResource(Oauth2Service service)
        {
            _service = service;
        }

        public GetRequest Get()
        {
            return new GetRequest(_service);
        }

        public class GetRequest : ClientServiceRequest<Data.Userinfo>
        {
            public GetRequest(Oauth2Service service)
                : base(service, "GET", "userinfo")
            { }
        }
    }
}
