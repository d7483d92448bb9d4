using System;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Net.Tortevik.Destination.SkyDrive.Business
{
    /// <summary>
    /// The signed-in account, as the "me" call of the token's API returns it.
    /// </summary>
    public class SkyDriveUserInfo
    {
        public SkyDriveUserInfo(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Live names the account in "name", Graph in "displayName".
        /// </summary>
        internal static SkyDriveUserInfo RequestInstance(Provider provider, AuthInfo authInfo)
        {
            #region Argument Checking

            if (provider == null)
                throw new ArgumentNullException("provider");
            if (authInfo == null)
                throw new ArgumentNullException("authInfo");

            #endregion

            var response = provider.Execute(new RestRequest("me"), authInfo);

            Exception exception;
            if (ResponseChecker.HasError(response, out exception))
                throw exception;

            var data = JObject.Parse(response.Content);
            return new SkyDriveUserInfo(data.Value<string>(authInfo.OneDriveApiType == OneDriveApiType.Live ? "name" : "displayName"));
        }

        public string Name { get; private set; }
    }
}
