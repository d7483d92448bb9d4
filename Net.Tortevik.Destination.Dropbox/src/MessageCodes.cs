/*
 * Numeric codes attached to DestinationException for each Dropbox operation failure, numbered
 * consecutively from 5000 (test) to 5010 (free-space check).
 */
namespace Net.Tortevik.Destination.Dropbox
{
    internal class MessageCodes
    {
        internal const int TestError = 5000;

        internal const int InitializationError = 5001;
        internal const int FinalizationError = 5002;

        internal const int FolderExistsError = 5003;
        internal const int FileExistsError = 5004;

        internal const int CreateFolderError = 5005;

        internal const int UploadFileError = 5006;
        internal const int DeleteFileError = 5007;
        
        internal const int SearchFilesError = 5008;
        internal const int VerifyFilesError = 5009;

        internal const int SpaceCheckError = 5010;
    }
}
