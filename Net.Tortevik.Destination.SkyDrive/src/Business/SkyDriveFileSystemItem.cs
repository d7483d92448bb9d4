using System;
using Newtonsoft.Json.Linq;

namespace Net.Tortevik.Destination.SkyDrive.Business
{
    /// <summary>
    /// An item of the drive as the Live API returns it. Fields missing from the JSON become null.
    /// </summary>
    public class SkyDriveFileSystemItem
    {
        public SkyDriveFileSystemItem(JObject data)
        {
            Id = data.Value<string>("id");
            Name = data.Value<string>("name");
            Type = data.Value<string>("type");
            Size = data.Value<long?>("size");
            CreatedAt = data.Value<DateTime?>("created_time");
            UpdatedAt = data.Value<DateTime?>("updated_time");
        }

        /// <summary>
        /// A folder ("folder", "album") becomes a <see cref="SkyDriveFolderInfo"/>, anything else a
        /// <see cref="SkyDriveFileInfo"/>.
        /// </summary>
        internal static SkyDriveFileSystemItem Create(JObject data)
        {
            var type = data.Value<string>("type");
            return type == "folder" || type == "album"
                       ? (SkyDriveFileSystemItem) new SkyDriveFolderInfo(data)
                       : new SkyDriveFileInfo(data);
        }

        public string Id { get; private set; }

        public string Name { get; private set; }

        public string Type { get; private set; }

        public long? Size { get; private set; }

        public DateTime? CreatedAt { get; private set; }

        public DateTime? UpdatedAt { get; private set; }
    }
}
