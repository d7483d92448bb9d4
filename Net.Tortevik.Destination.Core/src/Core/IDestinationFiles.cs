using System.IO;

namespace Net.Tortevik.Destination.Core
{
	/// <summary>
	/// The file operations of a destination; remote paths are relative to its configured path.
	/// </summary>
	public interface IDestinationFiles
	{
		char[] PathSeparator { get; }

		bool IsFolderExists(string path);

		bool IsFileExists(string path);

		void CreateFolder(string path);

		/// <summary>
		/// Uploads the file under its own name.
		/// </summary>
		void UploadFile(FileInfo localFile);

		void UploadFile(FileInfo localFile, string remotePath);

		void DeleteFile(string remotePath);

		IRemoteFileInfo[] Search(string path, string searchPattern);

		bool VerifyFile(FileInfo localFile, string remotePath, out string message);

		/// <summary>
		/// True when each uploaded file must be verified.
		/// </summary>
		bool IsNeedToVerifyFile { get; }

		string GetDestinationTextToLog(string destinationText);
	}
}
