/*
 * Carries the state of a chunked upload as the service reports it: its upload id, the offset
 * reached and the expiry time.
 */
using System;

namespace Net.Tortevik.Destination.Dropbox.Business
{
    internal class ChunkUploadInfo : ResponseData
    {
        public string UploadId
        {
            get;
            set;
        }

        public long Offset
        {
            get;
            set;
        }

        public DateTime Expires
        {
            get;
            set;
        }
    }
}
