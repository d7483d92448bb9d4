/*
 * Holds the common fields of a remote item. The JSON constructor reads them from a parsed object
 * and parses the nested "parent" and "path_collection" objects into BoxFolderMiniInfo and
 * PathCollection, leaving each null when absent. String fields default to empty. The other
 * constructor takes type, id and name from an existing ElementInfo and sets the rest directly,
 * without parsing.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Net.Tortevik.Destination.Boxcom.Business
{
    public class BoxItemMiniInfo : ElementInfo
    {
        public BoxItemMiniInfo(string data) : this(JObject.Parse(data)) { }

        public BoxItemMiniInfo(JObject data)
            : base(data)
        {
            SequenceId = data.GetPropertyValue("sequence_id", string.Empty);
            ETag = data.GetPropertyValue("etag", string.Empty);
            CreatedAt = data.GetDateTimeValue("created_at");
            ModifiedAt = data.GetDateTimeValue("modified_at");
            Size = data.GetLongValue("size");
            // The parent is parsed recursively as a folder; a response without a "parent" object
            // gives a null Parent.
            var parent = data.GetPropertyValue<JObject>("parent", null);
            Parent = parent == null ? null : new BoxFolderMiniInfo(parent);
            Status = data.GetPropertyValue("item_status", string.Empty);
            var pathCollection = data.GetPropertyValue<JObject>("path_collection", null);
            PathCollection = pathCollection == null ? null : new PathCollection(pathCollection);
        }

        public BoxItemMiniInfo(ElementInfo info, string sequenceId, string eTag, DateTime? createdAt, DateTime? modifiedAt, long? size, BoxFolderMiniInfo parent, string status, PathCollection pathCollection)
            : base(info.Type, info.Id, info.Name)
        {
            SequenceId = sequenceId;
            ETag = eTag;
            CreatedAt = createdAt;
            ModifiedAt = modifiedAt;
            Size = size;
            Parent = parent;
            Status = status;
            PathCollection = pathCollection;
        }

        public string SequenceId { get; private set; }

        public string ETag { get; private set; }

        public DateTime? CreatedAt { get; private set; }

        public DateTime? ModifiedAt { get; private set; }

        public long? Size { get; private set; }

        public BoxFolderMiniInfo Parent { get; private set; }

        public string Status { get; private set; }

        public PathCollection PathCollection { get; private set; }
    }
}
