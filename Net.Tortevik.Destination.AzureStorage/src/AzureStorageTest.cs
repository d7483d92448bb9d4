using System;
using System.Globalization;
using System.IO;
using Net.Tortevik.Destination.AzureStorage.Resources;
using Net.Tortevik.Destination.Core;

namespace Net.Tortevik.Destination.AzureStorage
{
	/// <summary>
	/// Destination test for Azure Storage destination.
	/// </summary>
	public class AzureStorageTest : DestinationTestBase
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="AzureStorageTest"/> class.
		/// </summary>
		/// <param name="destination">The parent destination.</param>
		public AzureStorageTest(IBackupDestination destination)
			: base(destination)
		{ }

		#endregion

		#region DestinationTestBase members

		protected override void DoTest()
		{
			var connection = Destination.Connection;
			// Remembers the starting state so the finally block only closes a connection this test
			// opened itself.
			var isConnectionActive = connection.IsActive;
			var files = Destination.Files;
			try
			{
				if (!isConnectionActive)
				{
					connection.IsActive = true;
				}
				var localTemporaryFile = GetTemporaryLocalFile();


                // Writes the current time, so every test run uploads new content.
                File.WriteAllText(localTemporaryFile.FullName, DateTime.Now.ToString(CultureInfo.InvariantCulture));
				files.UploadFile(localTemporaryFile);
				// The test file is removed by its name alone, which assumes it was uploaded under
				// that name.
				files.DeleteFile(localTemporaryFile.Name);
			}
			catch (DestinationException)
			{
				// Destination errors pass through unchanged; any other error is wrapped with code
				// 6000.
				throw;
			}
			catch (Exception ex)
			{
				throw new DestinationException(6000, LocalStrings.DestinationExceptionMessage, ex);
			}
			finally
			{
				if (!isConnectionActive)
				{
					connection.IsActive = false;
				}
			}
		}

		/// <summary>
		/// Gets a test success text.
		/// </summary>
		public override string TestSuccessfullyText
		{
			get
			{
				return LocalStrings.DestinationTestSuccess;
			}
		}

		/// <summary>
		/// Gets a test title.
		/// </summary>
		public override string TestTitle
		{
			get
			{
				return LocalStrings.DestinationTestTitle;
			}
		}

		#endregion
	}
}
