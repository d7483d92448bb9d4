/*
 * A folder or album item; it adds nothing to the fields the base class reads from the JSON.
 */
using Newtonsoft.Json.Linq;

namespace Net.Tortevik.Destination.SkyDrive.Business
{
    public class SkyDriveFolderInfo : SkyDriveFileSystemItem
    {
        public SkyDriveFolderInfo(JObject data)
            : base(data)
        {
        }
    }
}
