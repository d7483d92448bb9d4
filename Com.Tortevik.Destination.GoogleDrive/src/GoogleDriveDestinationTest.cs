/*
 * Checks that the destination works by sending a small temporary file and removing it again.
 * DoTest turns the connection on if it was off, writes the current time into a file named by
 * GetTemporaryLocalFile, uploads it through the destination's file service and then deletes the
 * remote copy. The finally block restores the earlier connection state and removes the local file.
 */
using System;
using System.Globalization;
using System.IO;


using Net.Tortevik.Destination.Core;

namespace Com.Tortevik.Destination.GoogleDrive
{
    using Resources;

    public class GoogleDriveDestinationTest : DestinationTestBase
    {
        public GoogleDriveDestinationTest(IBackupDestination destination)
            : base(destination)
        {
        }

        protected override void DoTest()
        {
            IDestinationConnection connection = Destination.Connection;
            IDestinationFiles files = Destination.Files;

            // Saved so that the finally block turns off only a connection that this test turned
            // on.
            bool isActive = connection.IsActive;
            if (!isActive)
            {
                connection.IsActive = true;
            }

            FileInfo testFile = null;
            try
            {
                testFile = GetTemporaryLocalFile();
                File.WriteAllText(testFile.FullName, DateTime.Now.ToString(CultureInfo.InvariantCulture));

                files.UploadFile(testFile);
                // The remote copy is addressed by the local file's name alone, without its temp
                // folder path.
                files.DeleteFile(testFile.Name);
            }
            catch (DestinationException)
            {
                // Errors already of the destination's own type pass through unchanged; any other
                // error is wrapped with TestError, 6000.
                throw;
            }
            catch (Exception exception)
            {
                throw new DestinationException(
                    MessageCodes.TestError, LocalStrings.GoogleDriveDestinationException, exception);
            }
            finally
            {
                if (!isActive)
                {
                    connection.IsActive = false;
                }
                // testFile stays null if GetTemporaryLocalFile threw, so the null-conditional
                // skips the delete.
                testFile?.Delete();
            }
        }

        public override string TestSuccessfullyText
        {
            get { return LocalStrings.GoogleDriveDestinationTestSuccess; }
        }

        public override string TestTitle
        {
            get { return LocalStrings.GoogleDriveDestinationTestTitle; }
        }

        #region Auxiliary methods

        protected override FileInfo GetTemporaryLocalFile()
        {
            // If GetRandomFileName returns "ab12cd34.xyz", the path becomes
            // "SQLBF_Test_ab12cd34.xyz" in the temp folder; this method does not create the file.
            string testFileName = string.Format(
                CultureInfo.InvariantCulture, "SQLBF_Test_{0}", Path.GetRandomFileName());
            string testFilePath = Path.Combine(Path.GetTempPath(), testFileName);
            return new FileInfo(testFilePath);
        }

        #endregion
    }
}
