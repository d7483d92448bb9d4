/*
 * Holds the metadata of one file entry as deserialized from a service response. Size and Rev are
 * strings kept alongside the numeric Bytes and Revision. It implements IDropboxFileItem, as
 * DropboxFolderInfo does, so either can be handled through that interface.
 */
using System;

namespace Net.Tortevik.Destination.Dropbox.Business
{
    public class DropboxFileInfo : ResponseData, IDropboxFileItem
    {
        public string Size
        {
            get;
            set;
        }

        public string Rev
        {
            get;
            set;
        }

        public bool ThumbExists
        {
            get;
            set;
        }

        public long Bytes
        {
            get;
            set;
        }

        public DateTime Modified
        {
            get;
            set;
        }

        public string Path
        {
            get;
            set;
        }

        public bool IsDir
        {
            get;
            set;
        }

        public string Icon
        {
            get;
            set;
        }

        public string Root
        {
            get;
            set;
        }

        public string MimeType
        {
            get;
            set;
        }

        public long Revision
        {
            get;
            set;
        }
    }
}
