/*
 * Models Box folders at two levels: BoxFolderMiniInfo for the short form found in listings and
 * paths, and BoxFolderInfo, which adds the page of child items that a folder request returns,
 * parsed as MiniItemCollection. BoxFolderInfo also holds the static calls that fetch a folder page
 * and create a subfolder. Both send a Bearer header and pass the reply through
 * ResponseChecker.HasError before parsing it.
 */
using System;
using System.Net;
using Net.Tortevik.Destination.Boxcom.Resources;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Net.Tortevik.Destination.Boxcom.Business
{
    public class BoxFolderMiniInfo : BoxItemMiniInfo
    {
        public BoxFolderMiniInfo(String data)
            : base(data)
        {
        }

        public BoxFolderMiniInfo(JObject data)
            : base(data)
        {
        }

        /// <summary>
        /// Re-types a generic item as a folder by handing each of its fields to the base
        /// constructor; its item type is not checked.
        /// </summary>
        public BoxFolderMiniInfo(BoxItemMiniInfo info)
            : base(info, info.SequenceId, info.ETag, info.CreatedAt, info.ModifiedAt, info.Size, info.Parent, info.Status, info.PathCollection)
        {
        }
    }

    public class BoxFolderInfo : BoxFolderMiniInfo
    {
        /// <summary>
        /// Id used to address the root folder in folders/{id} requests.
        /// </summary>
        public const String RootFolderId = "0";

        public BoxFolderInfo(String data)
            : this(JObject.Parse(data))
        {
        }

        public BoxFolderInfo(JObject data)
            : base(data)
        {
            // ItemCollection stays null when the JSON has no item_collection object.
            var itemCollection = data.GetPropertyValue<JObject>("item_collection", null);
            ItemCollection = (itemCollection != null ? new MiniItemCollection(itemCollection) : null);
        }

        /// <summary>
        /// limit and offset go into the query string, since RestSharp places GetOrPost values there
        /// on a GET. A 404 gives null rather than an exception.
        /// </summary>
        internal static BoxFolderInfo RequestInstance(RestClient restClient, AuthToken authToken, String folderId, int limit = 100, int offset = 0)
        {
            #region Argument Checking

            if (restClient == null)
                throw new ArgumentNullException("restClient");
            if (authToken == null)
                throw new ArgumentNullException("authToken");

            #endregion

            var request = new RestRequest(String.Format("folders/{0}", folderId), Method.GET);
            request
                .AddParameter(
                    new Parameter("Authorization", String.Format("Bearer {0}", authToken.AccessToken), ParameterType.HttpHeader))
                .AddParameter(
                    new Parameter("limit", limit, ParameterType.GetOrPost))
                .AddParameter(
                    new Parameter("offset", offset, ParameterType.GetOrPost));

            IRestResponse response = restClient.Execute(request);
            if (response.StatusCode == HttpStatusCode.NotFound)
                return null;

            Exception exception;
            if (ResponseChecker.HasError(response, out exception))
                throw exception;

            var result = new BoxFolderInfo(response.Content);
            return result;
        }

        internal static BoxFolderMiniInfo CreateFolder(RestClient restClient, AuthToken authToken, BoxFolderMiniInfo parentFolderInfo, String name)
        {
            #region Argument Checking

            if (restClient == null)
                throw new ArgumentNullException("restClient");
            if (authToken == null)
                throw new ArgumentNullException("authToken");

            #endregion

            // RequestFormat has to be set before AddBody so the anonymous object is serialized as
            // JSON, giving a body like {"name":"Docs","parent":{"id":"0"}}.
            var request = new RestRequest("folders", Method.POST)
            {
                RequestFormat = DataFormat.Json,
            };

            request.AddParameter(
                new Parameter("Authorization", String.Format("Bearer {0}", authToken.AccessToken), ParameterType.HttpHeader));

            var parent = new
            {
                id = parentFolderInfo.Id,
            };
            var folder = new
            {
                name,
                parent = parent,
            };
            request.AddBody(folder);

            IRestResponse response = restClient.Execute(request);

            Exception exception;
            if (ResponseChecker.HasError(response, out exception))
                throw exception;

            // Only the short form is parsed from the reply; a BoxFolderInfo with children needs a
            // separate RequestInstance call.
            var result = new BoxFolderMiniInfo(response.Content);
            return result;
        }

        public MiniItemCollection ItemCollection { get; private set; }
    }

    /// <summary>
    /// Holds one page of a folder's children. Each count stays null when its field is missing or is
    /// not an integer.
    /// </summary>
    public class MiniItemCollection
    {
        public MiniItemCollection(String data)
            : this(JObject.Parse(data))
        {
        }

        public MiniItemCollection(JObject data)
        {
            TotalCount = data.GetIntValue("total_count");
            var array = data.GetPropertyValue<JArray>("entries", null);
            Entries = (array != null ? GetEntries(array) : null);
            Offset = data.GetIntValue("offset");
            Limit = data.GetIntValue("limit");
        }

        private static BoxItemMiniInfo[] GetEntries(JArray array)
        {
            // Entries keeps the JSON order and length; an element that yields no JObject leaves a
            // null slot.
            var items = new BoxItemMiniInfo[array.Count];
            for (int i = 0; i < array.Count; i++)
            {
                var token = array[i];
                var jObject = token.Value<JObject>();
                items[i] = (jObject != null ? new BoxItemMiniInfo(jObject) : null);
            }
            return items;
        }

        public int? TotalCount { get; private set; }

        public BoxItemMiniInfo[] Entries { get; private set; }

        public int? Offset { get; private set; }

        public int? Limit { get; private set; }
    }
}
