/*
 * Parses the Box record of the signed-in user and fetches it from users/me with the caller's
 * token. Missing text fields become empty strings and missing numbers or dates become null.
 * Provider.GetUserInfo calls RequestInstance once and caches the result.
 */
using System;
using Net.Tortevik.Destination.Boxcom.Resources;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Net.Tortevik.Destination.Boxcom.Business
{
    public class BoxUserInfo : ElementInfo
    {
        public BoxUserInfo(String data)
            : this(JObject.Parse(data))
        {
        }

        public BoxUserInfo(JObject data)
            : base(data)
        {
            Login = data.GetPropertyValue("login", String.Empty);
            CreatedAt = data.GetDateTimeValue("created_at");
            ModifiedAt = data.GetDateTimeValue("modified_at");
            Language = data.GetPropertyValue("language", String.Empty);
            // Sizes are read as long; an absent field or one that does not parse as Int64 gives
            // null. A space_amount of 10737418240 fits here but would overflow an int.
            SpaceAmount = data.GetLongValue("space_amount");
            SpaceUsed = data.GetLongValue("space_used");
            MaxUploadSize = data.GetLongValue("max_upload_size");
            Status = data.GetPropertyValue("status", String.Empty);
            JobTitle = data.GetPropertyValue("job_title", String.Empty);
            Phone = data.GetPropertyValue("phone", String.Empty);
            Address = data.GetPropertyValue("address", String.Empty);
            AvatarUrl = data.GetPropertyValue("avatar_url", String.Empty);
        }

        internal static BoxUserInfo RequestInstance(RestClient restClient, AuthToken authToken)
        {
            #region Argument Checking

            if (restClient == null)
                throw new ArgumentNullException("restClient");
            if (authToken == null)
                throw new ArgumentNullException("authToken");

            #endregion

            // No method is given, so RestSharp sends GET. There is no NotFound branch, so every
            // reply goes through the error check.
            var request = new RestRequest("users/me");
            var parameter = new Parameter("Authorization", String.Format("Bearer {0}", authToken.AccessToken), ParameterType.HttpHeader);
            request.AddParameter(parameter);

            IRestResponse response = restClient.Execute(request);

            Exception exception;
            if (ResponseChecker.HasError(response, out exception))
                throw exception;

            var result = new BoxUserInfo(response.Content);
            return result;
        }

        public String Login { get; private set; }

        public DateTime? CreatedAt { get; private set; }

        public DateTime? ModifiedAt { get; private set; }

        public String Language { get; private set; }

        public long? SpaceAmount { get; private set; }

        public long? SpaceUsed { get; private set; }

        public long? MaxUploadSize { get; private set; }

        public String Status { get; private set; }

        public String JobTitle { get; private set; }

        public String Phone { get; private set; }

        public String Address { get; private set; }

        public String AvatarUrl { get; private set; }
    }
}
