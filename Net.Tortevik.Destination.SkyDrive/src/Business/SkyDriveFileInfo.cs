/*
 * A drive item that is not a folder or album, with all its fields read by the base class.
 */
using Newtonsoft.Json.Linq;

namespace Net.Tortevik.Destination.SkyDrive.Business
{
    public class SkyDriveFileInfo : SkyDriveFileSystemItem
    {
        public SkyDriveFileInfo(JObject data)
            : base(data)
        {
        }
    }
}
