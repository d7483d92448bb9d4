/*
 * Numeric codes for destination failures; DestinationException's DestinationError constructors
 * cast these to int and keep them in Code.
 */
namespace Net.Tortevik.Destination.Core
{
	/// <summary>
	/// Named codes of destination errors.
	/// </summary>
	public enum DestinationError
	{
		DestinationTestFailure = 8000,
		DestinationFolderExistsError = 8003,
		DestinationFileExistsError = 8004,
		DestinationFolderCreateError = 8005,
		DestinationFileUploadError = 8006,
		DestinationFileDeleteError = 8007,
		DestinationFilesSearchError = 8008,
		ErrorVerifyingRemoteFileSize = 8009
	}
}
