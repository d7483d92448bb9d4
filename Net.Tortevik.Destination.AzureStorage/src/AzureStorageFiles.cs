/*
 * Carries out file operations for a backup destination against Azure blob storage: existence
 * checks, block-wise upload, delete, paged search and size verification. Each operation takes the
 * lazily built CloudBlobClient from the destination's AzureStorageConnection, looks up the
 * container named in the AzureStorageConfiguration, and joins the given path to the configured
 * Path with CombinePaths. Folders are not real here: folder checks report true and folder creation
 * does nothing. Upload creates a missing container, while the existence check and search answer
 * false or empty when it is missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.WindowsAzure.Storage.Blob;
using Net.Tortevik.Destination.AzureStorage.Resources;
using Net.Tortevik.Destination.Core;
using NLog;

namespace Net.Tortevik.Destination.AzureStorage
{
	/// <summary>
	/// Destination files operations.
	/// </summary>
	public class AzureStorageFiles : DestinationFilesBase
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="AzureStorageFiles"/> class.
		/// </summary>
		/// <param name="destination">
		/// The parent destination.
		/// </param>
		public AzureStorageFiles(IBackupDestination destination)
			: base(destination)
		{ }

		#endregion

		#region DestinationFilesBase members

		/// <summary>
		/// Returns separator character(s) to separates file system elements.
		/// </summary>
		/// <returns>
		/// The list of characters. 
		/// </returns>
		protected override char[] DoGetPathSeparator()
		{
			// Only '/' is reported as a separator, and every caller receives this same array
			// instance.
			return _pathDelimiterChar;
		}

		/// <summary>
		/// Checks existence of the specified folder.
		/// </summary>
		/// <param name="path">
		/// The path to the folder.
		/// </param>
		/// <returns>
		/// True if folder exists; otherwise - false.
		/// </returns>
		protected override bool DoIsFolderExists(string path)
		{
			// Reports every folder as present, which matches DoCreateFolder doing nothing.
			return true;
		}

		/// <summary>
		/// Checks existence of the specified file.
		/// </summary>
		/// <param name="path">
		/// The file name to check.
		/// </param>
		/// <returns>
		/// True if file exists; otherwise - false.
		/// </returns>
		protected override bool DoIsFileExists(string path)
		{
			var logger = Log;
			logger.Debug("DoIsFileExists. Path: \"{0}\"", path);
			
			var result = false;

			// Relies on the destination's connection being an AzureStorageConnection, whose
			// BlobClient property creates the client on first use and reuses it afterwards.
			var connection = Destination.Connection as AzureStorageConnection;
			var blobClient = connection.BlobClient;

			var configuration = Destination.Configuration as AzureStorageConfiguration;
			var containerName = configuration.ContainerName;

			logger.Trace("DoIsFileExists. Getting container reference... ContainerName: \"{0}\"", containerName);
			var container = blobClient.GetContainerReference(containerName);
			
			logger.Trace("DoIsFileExists. Checking if blob container exists...");
			// A missing container means no file can exist, so false is returned without a blob
			// request; unlike upload, the container is not created here.
			if (container.Exists())
			{
				logger.Trace("DoIsFileExists. The blob container exists.");

				// The caller's path is placed under the configured Path, so the same relative name
				// maps to the same blob in upload, delete and verify.
				var fullPath = CombinePaths(configuration.Path, path);

				logger.Trace("DoIsFileExists. Getting block blob reference... FullPath: \"{0}\"", fullPath);
				var blob = container.GetBlockBlobReference(fullPath);

				logger.Trace("DoIsFileExists. Checking if file exists...");
				result = blob.Exists();
			}
			else
			{
				logger.Trace("DoIsFileExists. The blob container doesnot exist.");
			}

			return result;
		}

		/// <summary>
		/// Creates a new folder.
		/// </summary>
		/// <param name="path">
		/// The folder path.
		/// </param>
		protected override void DoCreateFolder(string path)
		{ }

		/// <summary>
		/// Uploads file to the specified destination.
		/// </summary>
		/// <param name="localFile">
		/// The local file.
		/// </param>
		/// <param name="remotePath">
		/// The remote file location.
		/// </param>
		protected override void DoUploadFile(FileInfo localFile, string remotePath)
		{
			var logger = Log;
			logger.Debug("DoUploadFile. LocalFile: \"{0}\"; RemotePath: \"{1}\"", localFile.FullName, remotePath);

			var connection = Destination.Connection as AzureStorageConnection;
			var blobClient = connection.BlobClient;

			var configuration = Destination.Configuration as AzureStorageConfiguration;
			var containerName = configuration.ContainerName;

			logger.Trace("DoUploadFile. Getting container reference... ConrainerName: \"{0}\"", containerName);
			var container = blobClient.GetContainerReference(containerName);

			logger.Trace("DoUploadFile. Checking is blob container exists...");
			// The first upload into a new container creates it, so the user does not have to
			// create it beforehand.
			if (!container.Exists())
			{
				logger.Trace("DoUploadFile. The blob container does not exist. Creating a blob container..");
				container.Create();
			}
			else
			{
				logger.Trace("DoUploadFile. The blob container already exists.");
			}

			var fullPath = CombinePaths(configuration.Path, remotePath);
			
			logger.Trace("DoUploadFile. Getting block blob reference... FullPath: \"{0}\"", fullPath);
			var blob = container.GetBlockBlobReference(fullPath);

			// Each block holds at most 4194304 bytes (4 MiB); a 10 MiB file is sent as blocks of
			// 4, 4 and 2 MiB with three IDs.
			var buffer = new byte[4194304];
			var blockIdList = new List<string>();

			logger.Trace("DoUploadFile. Opening local file to read... LocalFile: \"{0}\"", localFile.FullName);
			using (var stream = localFile.OpenRead())
			{
				var bytesRead = 0;
				var blockCounter = 1L;

				while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
				{
					logger.Trace("DoUploadFile. Readed \"{0}\" bytes from \"{1}\" file.", bytesRead, localFile.FullName);

					// The counter is padded to six digits before encoding, so block 1 becomes
					// "000001" and then "MDAwMDAx"; all IDs keep the same length for up to 999999
					// blocks.
					var blockId = Convert.ToBase64String(Encoding.UTF8.GetBytes(blockCounter.ToString("D6")));

					// The retry counter starts again at zero for each block, so failures of
					// earlier blocks do not use up the attempts of later ones.
					Int32 retryCount = 0;
					while (true)
					{
						try
						{
							logger.Trace("DoUploadFile. Putting a block... BlockId: \"{0}\"", blockId);
							// The stream covers only the first bytesRead bytes, so a short final
							// block does not carry leftover bytes from the previous read; the
							// block is staged and does not yet form part of the blob's content.
							blob.PutBlock(blockId, new MemoryStream(buffer, 0, bytesRead), null);

							logger.Trace("DoUploadFile. Adding the block id into result list... BlockId: \"{0}\"", blockId);
							// IDs are added only after a successful put and in read order, so the
							// committed list follows the file's byte order.
							blockIdList.Add(blockId);

							break;
						}
						catch (OperationCanceledException)
						{
							// Cancellation is passed on immediately instead of being retried.
							throw;
						}
						catch (Exception ex)
						{
							logger.ErrorException("DoUploadFile. Failed to put a block.", ex);
							// With the limit of 4 a block is tried at most five times, with a
							// one-second pause before each retry; the fifth failure is rethrown,
							// and the block list is then never committed.
							if (retryCount < 4)
							{
								Destination.Logger.LogWarning(string.Format("Failed to send block#{0}", blockCounter), ex);
								System.Threading.Thread.Sleep(1000);
								Destination.Logger.LogInfo("Trying again...");
								++retryCount;
								logger.Trace("DoUploadFile. Trying to put the block again... Attempt: \"{0}\"", retryCount);
							}
							else
							{
								throw;
							}
						}
					}
					// The counter advances only after the block has been stored, so IDs stay
					// consecutive.
					blockCounter++;
				}
			}
			logger.Trace("DoUploadFile. Putting the block list...");
			// Committing the ordered ID list is what makes the staged blocks the blob's content;
			// an empty file reads no bytes, so an empty list is committed.
			blob.PutBlockList(blockIdList);
		}

		/// <summary>
		/// Deletes a file on destination.
		/// </summary>
		/// <param name="remotePath">
		/// The path to file to delete.
		/// </param>
		protected override void DoDeleteFile(string remotePath)
		{
			var logger = Log;
			logger.Debug("DoDeleteFile. RemotePath: \"{0}\"", remotePath);

			var connection = Destination.Connection as AzureStorageConnection;
			var blobClient = connection.BlobClient;

			var configuration = Destination.Configuration as AzureStorageConfiguration;
			var containerName = configuration.ContainerName;

			logger.Trace("DoDeleteFile. Getting container reference... ContainerName: \"{0}\"", containerName);
			var container = blobClient.GetContainerReference(containerName);

			var fullPath = CombinePaths(configuration.Path, remotePath);
			
			logger.Trace("DoDeleteFile. Getting block blob reference... FullName: \"{0}\"", fullPath);
			var blob = container.GetBlockBlobReference(fullPath);

			logger.Trace("DoDeleteFile. Deleting file if exists...");
			// A blob that is already absent is not treated as an error, which lets repeated
			// deletes succeed.
			blob.DeleteIfExists();
		}

		/// <summary>
		/// Indicates that this destination requires for files verification.
		/// </summary>
		public override bool IsNeedToVerifyFile
		{
			get
			{
				// Marks uploaded files for checking, which DoVerifyFile does by comparing sizes.
				return true;
			}
		}

		/// <summary>
		/// Executes search algorithm.
		/// </summary>
		/// <param name="path">The remote path.</param>
		/// <param name="searchPattern">The search mask.</param>
		/// <returns>The remote info array.</returns>
		protected override IRemoteFileInfo[] DoSearch(string path, string searchPattern)
		{
			var logger = Log;
			logger.Debug("DoSearch. Path: \"{0}\"; SearchPattern: \"{1}\"", path ?? string.Empty, searchPattern ?? string.Empty);

			var result = new List<IRemoteFileInfo>();
			
			var connection = Destination.Connection as AzureStorageConnection;
			var blobClient = connection.BlobClient;

			var configuration = Destination.Configuration as AzureStorageConfiguration;
			var containerName = configuration.ContainerName;

			logger.Trace("DoSearch. Getting container reference... ContainerName: \"{0}\"", containerName);
			var container = blobClient.GetContainerReference(containerName);

			logger.Trace("DoSearch. Checking if the blob container exists...");
			if (container.Exists())
			{
				logger.Trace("DoSearch. The blob container exists.");

				// Backslashes become slashes so that Windows-style paths match blob name prefixes,
				// for example "a\b" becomes "a/b".
				var fullPath = CombinePaths(configuration.Path, path).Replace('\\', '/');
				
				logger.Trace("DoSearch. Getting directory reference... FullPath: \"{0}\"", fullPath);
				var directory = container.GetDirectoryReference(fullPath);

				BlobContinuationToken continuationToken = null;
				do
				{
					logger.Trace("DoSearch. Getting 512 items...");
					// With flat listing off, only direct children of the directory are returned,
					// in pages of at most 512 items; sub-directories arrive as directory items,
					// and the OfType filter below drops them.
					var resultSegment = directory.ListBlobsSegmented(
						false,
						BlobListingDetails.Metadata,
						512,
						continuationToken,
						new BlobRequestOptions(),
						new Microsoft.WindowsAzure.Storage.OperationContext());
					var items = resultSegment.Results
						.OfType<CloudBlockBlob>()
						.Where(x => IsFitMask(ExtractFileName(x.Name), searchPattern))
						.Select<CloudBlockBlob, IRemoteFileInfo>(BlobToRemoteFileInfo);
					result.AddRange(items);
					continuationToken = resultSegment.ContinuationToken;
				} while (continuationToken != null && !string.IsNullOrEmpty(continuationToken.NextMarker));
				logger.Trace("DoSearch. All items have been retrieved.");
			}
			else
			{
				logger.Trace("DoSearch. The blob container does not exist.");
			}

			return result.ToArray();
		}

		/// <summary>
		/// Converts a blob into remote file info.
		/// </summary>
		/// <param name="blob">The blob.</param>
		/// <returns>The remote file info.</returns>
		private IRemoteFileInfo BlobToRemoteFileInfo(ICloudBlob blob)
		{
			// Blobs expose only a last-modified time, so it fills both timestamps, or
			// DateTime.MinValue when absent; Path is the URI path of the parent directory, not the
			// path passed to DoSearch.
			return new DefaultRemoteFileInfo
			{
				Type = FileType.File,
				Name = ExtractFileName(blob.Name),
				Path = blob.Parent.Uri.LocalPath,
				Attributes = new DefaultRemoteFileAttributes
				{
					CreatedDateTime = blob.Properties.LastModified.HasValue ? blob.Properties.LastModified.Value.LocalDateTime : DateTime.MinValue,
					UpdatedDateTime = blob.Properties.LastModified.HasValue ? blob.Properties.LastModified.Value.LocalDateTime : DateTime.MinValue
				}
			};
		}

		/// <summary>
		/// Executes file verification procedure.
		/// </summary>
		/// <param name="localFile">The local file info.</param>
		/// <param name="remotePath">The path to the remote file.</param>
		/// <param name="message">The verification error message.</param>
		/// <returns>The verification result</returns>
		protected override bool DoVerifyFile(FileInfo localFile, string remotePath, out string message)
		{
			var logger = Log;
			logger.Debug("DoVerifyFile. LocalFile: \"{0}\"; RemotePath: \"{1}\"", localFile, remotePath);

			var connection = Destination.Connection as AzureStorageConnection;
			var blobClient = connection.BlobClient;

			var configuration = Destination.Configuration as AzureStorageConfiguration;
			var containerName = configuration.ContainerName;

			logger.Trace("DoVerifyFile. Getting container reference... ContainerName: \"{0}\"", containerName);
			var container = blobClient.GetContainerReference(containerName);

			var fullPath = CombinePaths(configuration.Path, remotePath);
			
			logger.Trace("DoVerifyFile. Getting block blob reference... FullPath: \"{0}\"", fullPath);
			var remoteFile = container.GetBlockBlobReference(fullPath);

			logger.Trace("DoVerifyFile. Fetching the file attributes...");
			// Properties such as Length are filled only after this request; it throws if the blob
			// does not exist.
			remoteFile.FetchAttributes();

			// Only the byte count is compared: a 100-byte local file against a 96-byte blob gives
			// a message with 96 first and 100 second, while equal sizes leave the message null and
			// the method returns true.
			message = localFile.Length != remoteFile.Properties.Length
				? string.Format(LocalStrings.FilesSizeNotEqualsMessage, remoteFile.Properties.Length, localFile.Length)
				: null;
			
			logger.Trace("DoVerifyFile. The message result: \"{0}\"", message ?? string.Empty);
			return string.IsNullOrEmpty(message);
		}

		public override string GetDestinationTextToLog(string destinationText)
		{
			// Prefixes the destination name; with Name "Azure Storage" and text "x" the result is
			// "Azure Storage:x".
			return string.Format("{0}:{1}", Destination.Name, destinationText);
		}
		#endregion

		#region Private members

		private static Logger Log
		{
			get
			{
				// A logger is looked up on each access, so each method reads it once into a local
				// and uses that.
				return NLog.LogManager.GetCurrentClassLogger();
			}
		}

		#endregion

		#region Private fields

		/// <summary>
		/// Specifies path separator.
		/// </summary>
		private readonly char[] _pathDelimiterChar = new[] { '/' };
		#endregion
	}
}
