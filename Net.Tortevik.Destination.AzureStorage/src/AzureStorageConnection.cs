using System;
using Net.Tortevik.Destination.Core;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Blob;

namespace Net.Tortevik.Destination.AzureStorage
{
	/// <summary>
	/// Destination connection type.
	/// </summary>
	public class AzureStorageConnection : DestinationConnectionBase
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="AzureStorageConnection"/> class.
		/// </summary>
		/// <param name="destination">
		/// The parent destination.
		/// </param>
		public AzureStorageConnection(IBackupDestination destination)
			: base(destination)
		{
			// Lock object for the lazy creation of the blob client in BlobClient.
			_syncRoot = new object();
 		}

		#endregion

		#region DestinationConnectionBase members

		/// <summary>
		/// Opens a connection.
		/// </summary>
		protected override void OpenConnection()
		{}

		/// <summary>
		/// Closes a connection.
		/// </summary>
		protected override void CloseConnection()
		{
			// Only drops the cached client; the next BlobClient read builds a new one from the
			// settings current at that moment.
			_blobClient = null;
		}

		#endregion

		#region Internal members

		/// <summary>
		/// Gets an AzureStorageClient instance.
		/// </summary>
		internal CloudBlobClient BlobClient
		{
			get
			{
				// Double-checked locking: the outer test skips the lock once a client exists, and
				// the inner test stops two threads that both saw null from each creating a client.
				if (_blobClient == null)
				{
					lock (_syncRoot)
					{
						if (_blobClient == null)
						{
							_blobClient = CreateBlobClient();
						}
					}
				}
				return _blobClient;
			}
		}

		/// <summary>
		/// Creates a new instance of the <see cref="CloudBlobClient"/> class.
		/// </summary>
		/// <returns>
		/// The <see cref="CloudBlobClient"/> instance.
		/// </returns>
		internal CloudBlobClient CreateBlobClient()
		{
			// Assumes the destination holds an AzureStorageConfiguration; any other type gives
			// null and the next line throws NullReferenceException.
			var configuration = Destination.Configuration as AzureStorageConfiguration;
			var credentials = new StorageCredentials(configuration.AccountName, configuration.AccessKey);
			// UseHttps selects the scheme of the endpoints the account builds, unless
			// AZURESTORAGE_BLOB_URI gives the blob endpoint.
			var blobUri = Environment.GetEnvironmentVariable("AZURESTORAGE_BLOB_URI");
			var account = string.IsNullOrEmpty(blobUri)
				? new CloudStorageAccount(credentials, configuration.UseHttps)
				: new CloudStorageAccount(credentials, new Uri(blobUri), null, null, null);
			return account.CreateCloudBlobClient();
		}

		#endregion

		#region Private fields

		/// <summary>
		/// Volatile so a thread that skips the lock sees a fully published reference set by another
		/// thread.
		/// </summary>
		private volatile CloudBlobClient _blobClient;
		private readonly object _syncRoot;
		
		#endregion
	}
}
