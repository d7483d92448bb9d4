/*
 * Holds the entry metadata the delete endpoint returns, with IsDeleted marking the entry as
 * removed. Unlike DropboxFileInfo, IsDir is typed as a string and Revision as an int, so values
 * are read into these types when the response is deserialized. Size and Rev are strings alongside
 * the numeric Bytes and Revision.
 */
using System;

namespace Net.Tortevik.Destination.Dropbox.Business
{
    public class FileDeletedInfo : ResponseData
    {
        public string Size
        {
            get;
            set;
        }

        public bool IsDeleted
        {
            get;
            set;
        }

        public long Bytes
        {
            get;
            set;
        }

        public bool ThumbExists
        {
            get;
            set;
        }

        public string Rev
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

        public string IsDir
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

        public int Revision
        {
            get;
            set;
        }
    }
}
