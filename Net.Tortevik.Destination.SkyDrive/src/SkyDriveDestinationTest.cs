/*
 * Tests the destination end to end by uploading a temporary file that holds the current time and
 * then deleting it remotely. If the connection was inactive, it is activated for the test and
 * deactivated afterward. DestinationException passes through unchanged, and any other exception is
 * wrapped as a test failure.
 */
using System;
using System.Globalization;
using System.IO;
using Net.Tortevik.Destination.Core;

namespace Net.Tortevik.Destination.SkyDrive {

  public class SkyDriveDestinationTest : DestinationTestBase {

    public SkyDriveDestinationTest(IBackupDestination destination) : base(destination) {}

    protected override void DoTest() {
      var connection = Destination.Connection;
      var files = Destination.Files;

      // The original state is recorded so that the finally block deactivates only a connection
      // this test activated.
      var isActive = connection.IsActive;
      if (!isActive) {
        connection.IsActive = true;
      }

      try {
        var localFile = GetTemporaryLocalFile();

        File.WriteAllText(localFile.FullName, DateTime.Now.ToString(CultureInfo.InvariantCulture));
        files.UploadFile(localFile);

        files.DeleteFile(localFile.Name);
      } catch (DestinationException) {
        throw;
      } catch (Exception error) {
        throw new DestinationException(DestinationError.DestinationTestFailure, Resources.LocalStrings.SkyDriveDestinationError, error);
      } finally {
        if (!isActive) {
          connection.IsActive = false;
        }
      }
    }

    public override string TestSuccessfullyText { get { return Resources.LocalStrings.SkyDriveDestinationTestSuccess; } }

    public override string TestTitle { get { return Resources.LocalStrings.SkyDriveDestinationTestTitle; } }

  }

}
