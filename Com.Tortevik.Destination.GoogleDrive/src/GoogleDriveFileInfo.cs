/*
 * Wraps a Google Drive API file as a generic remote file info. Whenever a different file object is
 * assigned, its title is copied into Name and its created and modified dates into Attributes.
 */
using System;
using GFile = Google.Apis.Drive.v2.Data.File;
using IRemoteFileAttributes = Net.Tortevik.Destination.Core.IRemoteFileAttributes;
using DefaultRemoteFileAttributes = Net.Tortevik.Destination.Core.DefaultRemoteFileAttributes;
using DefaultRemoteFileInfo = Net.Tortevik.Destination.Core.DefaultRemoteFileInfo;

namespace Com.Tortevik.Destination.GoogleDrive
{
    internal class GoogleDriveFileInfo : DefaultRemoteFileInfo
    {
        private GFile _file;

        internal GoogleDriveFileInfo(GFile file)
        {
            File = file;
        }

        internal GFile File
        {
            get { return _file; }
            private set
            {
                // Reference comparison, so assigning the same object again skips the rebuild.
                if (_file != value)
                {
                    _file = value;
                    // Empty or missing date strings become DateTime.MinValue rather than null. Any
                    // other string goes through DateTime.Parse, which throws FormatException if
                    // the text cannot be parsed.
                    Name = _file.Title;
                    // Fill attributes
                    Attributes = new DefaultRemoteFileAttributes
                    {
                        CreatedDateTime = string.IsNullOrEmpty(_file.CreatedDate) ? (DateTime?)DateTime.MinValue : DateTime.Parse(_file.CreatedDate),
                        UpdatedDateTime = string.IsNullOrEmpty(_file.ModifiedDate) ? (DateTime?)DateTime.MinValue : DateTime.Parse(_file.ModifiedDate)
                    };
                }
            }
        }
    }
}
