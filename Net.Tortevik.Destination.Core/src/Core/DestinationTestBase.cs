using System.IO;

namespace Net.Tortevik.Destination.Core
{
	/// <summary>
	/// Tries a destination out through the destination's DoTest.
	/// </summary>
	public abstract class DestinationTestBase : IDestinationTest
	{
		protected DestinationTestBase(IBackupDestination destination)
		{
			Destination = destination;
		}

		public IBackupDestination Destination { get; private set; }

		public void Test()
		{
			DoTest();
		}

		public abstract string TestSuccessfullyText { get; }

		public abstract string TestTitle { get; }

		protected abstract void DoTest();

		/// <summary>
		/// A new empty file in the temporary folder, for the test to upload.
		/// </summary>
		protected virtual FileInfo GetTemporaryLocalFile()
		{
			return new FileInfo(Path.GetTempFileName());
		}
	}
}
