using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Net.Tortevik.Destination.Core
{
	/// <summary>
	/// The file operations of a destination: the public members run the destination's Do* members.
	/// </summary>
	public abstract class DestinationFilesBase : IDestinationFiles
	{
		protected DestinationFilesBase(IBackupDestination destination)
		{
			Destination = destination;
		}

		public IBackupDestination Destination { get; private set; }

		#region IDestinationFiles members

		public char[] PathSeparator
		{
			get { return DoGetPathSeparator(); }
		}

		public bool IsFolderExists(string path)
		{
			return DoIsFolderExists(path);
		}

		public bool IsFileExists(string path)
		{
			return DoIsFileExists(path);
		}

		public void CreateFolder(string path)
		{
			DoCreateFolder(path);
		}

		public void UploadFile(FileInfo localFile)
		{
			UploadFile(localFile, localFile.Name);
		}

		public void UploadFile(FileInfo localFile, string remotePath)
		{
			DoUploadFile(localFile, remotePath);
		}

		public void DeleteFile(string remotePath)
		{
			DoDeleteFile(remotePath);
		}

		public IRemoteFileInfo[] Search(string path, string searchPattern)
		{
			return DoSearch(path, searchPattern);
		}

		public bool VerifyFile(FileInfo localFile, string remotePath, out string message)
		{
			return DoVerifyFile(localFile, remotePath, out message);
		}

		public virtual bool IsNeedToVerifyFile
		{
			get { return false; }
		}

		public virtual string GetDestinationTextToLog(string destinationText)
		{
			return destinationText;
		}

		#endregion

		#region Members for the destinations

		protected abstract char[] DoGetPathSeparator();

		protected abstract bool DoIsFolderExists(string path);

		protected abstract bool DoIsFileExists(string path);

		protected abstract void DoCreateFolder(string path);

		protected abstract void DoUploadFile(FileInfo localFile, string remotePath);

		protected abstract void DoDeleteFile(string remotePath);

		protected abstract IRemoteFileInfo[] DoSearch(string path, string searchPattern);

		protected abstract bool DoVerifyFile(FileInfo localFile, string remotePath, out string message);

		/// <summary>
		/// Runs a call to the remote service.
		/// </summary>
		protected T DoRemoteFunction<T>(Func<T> function)
		{
			return function();
		}

		/// <summary>
		/// Joins two paths with the first path separator; an empty part is left out.
		/// </summary>
		protected string CombinePaths(string path1, string path2)
		{
			var parts = new[] {path1, path2}.Where(x => !string.IsNullOrEmpty(x)).Select(x => x.Trim(PathSeparator));
			return string.Join(PathSeparator[0].ToString(), parts.Where(x => x.Length > 0));
		}

		/// <summary>
		/// The part of the path before its last separator.
		/// </summary>
		protected string ExtractFilePath(string path)
		{
			var index = path.LastIndexOfAny(PathSeparator);
			return index < 0 ? string.Empty : path.Substring(0, index);
		}

		/// <summary>
		/// The part of the path after its last separator.
		/// </summary>
		protected string ExtractFileName(string path)
		{
			return path.Substring(path.LastIndexOfAny(PathSeparator) + 1);
		}

		/// <summary>
		/// Whether the name fits the mask, where * stands for any characters and ? for one; no mask
		/// fits every name.
		/// </summary>
		protected static bool IsFitMask(string name, string mask)
		{
			if (string.IsNullOrEmpty(mask))
			{
				return true;
			}
			var pattern = "^" + Regex.Escape(mask).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
			return Regex.IsMatch(name, pattern, RegexOptions.IgnoreCase);
		}

		#endregion
	}
}
