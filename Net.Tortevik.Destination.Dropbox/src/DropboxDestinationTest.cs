/*
 * Checks that a Dropbox destination is usable by uploading a small temporary file and then
 * deleting it remotely. The test connects the destination only for its own duration and restores
 * the previous connection state afterwards. Any failure other than DestinationException is wrapped
 * with the TestError code.
 */
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Dropbox.Resources;
using System;
using System.Globalization;
using System.IO;

namespace Net.Tortevik.Destination.Dropbox
{
    public sealed class DropboxDestinationTest : DestinationTestBase
    {
        public DropboxDestinationTest(IBackupDestination destination)
            : base(destination)
        {
        }

        protected override void DoTest()
        {
            // Without a saved configuration, no request is attempted.
            if (!Destination.Configuration.ConfigurationInfo.IsSet)
            {
                throw new DestinationException(MessageCodes.TestError, 
                    LocalStrings.DropboxConfigurationNotSetText);
            }

            var connection = Destination.Connection;
            // The original state is kept so that the finally block disconnects only a connection
            // this test activated.
            var isConnected = connection.IsActive;
            if (!isConnected)
            {
                connection.IsActive = true;
            }

            var files = Destination.Files;
            FileInfo testFile = null;
            try
            {
                testFile = GetTemporaryLocalFile();
                // The file holds the current time in the invariant culture. The remote copy is
                // then deleted by the local file's name.
                File.WriteAllText(testFile.FullName, DateTime.Now.ToString(CultureInfo.InvariantCulture));
                files.UploadFile(testFile);
                files.DeleteFile(testFile.Name);
            }
            catch (DestinationException)
            {
                // Rethrowing here keeps the codes set by the upload or delete calls, instead of
                // replacing them with TestError.
                throw;
            }
            catch (Exception ex)
            {
                throw new DestinationException(MessageCodes.TestError,
                    LocalStrings.DropboxExceptionMessage, ex);
            }
            finally
            {
                if (!isConnected)
                {
                    connection.IsActive = false;
                }
                if (testFile != null)
                {
                    try
                    {
                        // Failures when deleting the local temporary file are ignored, so they
                        // never hide the test's own result.
                        testFile.Delete();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Gets displayed in UI message in case of successfully destination connection.
        /// </summary>
        public override string TestSuccessfullyText
        {
            get
            {
                return LocalStrings.DropboxDestinationTestSuccess;
            }
        }

        /// <summary>
        /// Gets current destination test title text.
        /// </summary>
        public override string TestTitle
        {
            get
            {
                return LocalStrings.DropboxDestinationTestTitle;
            }
        }

        /// <summary>
        /// Gets local file used for a test as <see cref="FileInfo"/> object.
        /// </summary>
        protected override FileInfo GetTemporaryLocalFile()
        {
            // The fixed name in the temp folder means each run overwrites the same local file.
            const string toUploadFile = "SQLBF_Test_destination.tmp";
            return new FileInfo(Path.Combine(Path.GetTempPath(), toUploadFile));
        }
    }
}
