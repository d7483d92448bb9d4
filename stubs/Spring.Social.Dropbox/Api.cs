// Replacement for Spring.Social.Dropbox's API types (Spring.Social.Dropbox.Api): the members the Dropbox
// destination calls.
using System;
using System.Collections.Generic;
using Spring.Rest.Client;

namespace Spring.Social.Dropbox.Api
{
    public enum AccessLevel
    {
        /// <summary>The whole Dropbox: paths are under the "dropbox" root.</summary>
        Full
    }

    public interface IDropbox
    {
        IRestOperations RestOperations { get; }

        DropboxProfile GetUserProfile();

        Entry CreateFolder(string path);

        Entry Delete(string path);

        Entry GetMetadata(string path);

        IList<Entry> Search(string path, string query);
    }

    public class DropboxProfile
    {
        public string DisplayName { get; set; }
    }

    /// <summary>The metadata of a file or folder; Contents lists a folder's children.</summary>
    public class Entry
    {
        public long Bytes { get; set; }

        public bool IsDirectory { get; set; }

        public string Path { get; set; }

        public DateTime? ModifiedDate { get; set; }

        public IList<Entry> Contents { get; set; }
    }

    /// <summary>An error status of the API, with the error text it gave.</summary>
    public class DropboxApiException : Exception
    {
        public DropboxApiException(string error, string message)
            : base(message)
        {
            Error = error;
        }

        public string Error { get; private set; }
    }
}
