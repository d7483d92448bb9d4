/*
 * Parses a Box path_collection object into its count and the list of folders on an item's path,
 * each as a BoxFolderMiniInfo.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Net.Tortevik.Destination.Boxcom.Business
{
    public class PathCollection
    {
        public PathCollection(String data)
            : this(JObject.Parse(data))
        {
        }

        public PathCollection(JObject data)
        {
            TotalCount = data.GetIntValue("total_count");
            var array = data.GetPropertyValue<JArray>("entries", null);
            Entries = (array != null ? GetEntries(array) : null);
        }

        private static BoxFolderMiniInfo[] GetEntries(JArray array)
        {
            var items = new BoxFolderMiniInfo[array.Count];
            for (int i = 0; i < array.Count; i++)
            {
                var token = array[i];
                var jObject = token.Value<JObject>();
                // Unlike MiniItemCollection, there is no null check; each element is passed
                // straight to the folder constructor.
                items[i] = new BoxFolderMiniInfo(jObject);
            }
            return items;
        }

        public int? TotalCount { get; private set; }

        public BoxFolderMiniInfo[] Entries { get; private set; }
    }
}
