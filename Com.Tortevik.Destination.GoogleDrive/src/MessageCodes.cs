/*
 * Numeric codes for errors raised by this destination, numbered one after another from 6000 up to
 * 6009; GoogleDriveDestinationTest passes TestError when it wraps an unexpected failure.
 */
namespace Com.Tortevik.Destination.GoogleDrive
{
    internal class MessageCodes
    {
        internal const int TestError = 6000;
        internal const int InitializationError = 6001;
        internal const int FinalizationError = 6002;

        internal const int FolderExistsError = 6003;
        internal const int FileExistsError = 6004;
        internal const int CreateFolderError = 6005;
        internal const int UploadFileError = 6006;
        internal const int DeleteFileError = 6007;
        internal const int SearchFilesError = 6008;
        internal const int VerifyFilesError = 6009;
    }
}
