/*
 * Holds the metadata of a folder entry as deserialized from a service response, with the same
 * descriptive fields as DropboxFileInfo plus Hash. It also carries Contents, the folder's
 * children. Size and Rev are strings kept beside the numeric Bytes and Revision, and the class
 * implements IDropboxFileItem.
 */
using System;
using System.Collections.Generic;

namespace Net.Tortevik.Destination.Dropbox.Business
{
    public class DropboxFolderInfo : ResponseData, IDropboxFileItem
    {
        public string Size
        {
            get;
            set;
        }

        public string Hash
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

        public long Revision
        {
            get;
            set;
        }

        /// <summary>
        /// Children are typed as DropboxFileInfo, so a subfolder entry in the listing is read into
        /// the file type with IsDir telling them apart.
        /// </summary>
        public List<DropboxFileInfo> Contents
        {
            get;
            set;
        }
    }
}
