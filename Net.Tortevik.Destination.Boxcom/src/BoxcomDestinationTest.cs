/*
 * Checks a destination end to end. If needed, it activates the connection for the test, writes the
 * current time to a temporary local file, uploads that file through the destination's Files, and
 * deletes it again by name. In the finally block it puts the connection back in its earlier state.
 */
using System;
using System.Globalization;
using System.IO;
using Net.Tortevik.Destination.Boxcom.Resources;
using Net.Tortevik.Destination.Core;

namespace Net.Tortevik.Destination.Boxcom
{
    public class BoxcomDestinationTest : DestinationTestBase
    {
        public BoxcomDestinationTest(IBackupDestination destination)
            : base(destination)
        {
        }

        protected override void DoTest()
        {
            var connection = Destination.Connection;
            var destFiles = Destination.Files;
            var isActivated = connection.IsActive;
            // The earlier state is remembered so the finally block only deactivates a connection
            // that this test activated.
            if (!isActivated)
                connection.IsActive = true;
            try
            {
                var fileInfo = GetTemporaryLocalFile();
                // The text only gives the file some content, written in the invariant culture so
                // it does not depend on local settings.
                File.WriteAllText(fileInfo.FullName, DateTime.Now.ToString(CultureInfo.InvariantCulture));
                destFiles.UploadFile(fileInfo);
                destFiles.DeleteFile(fileInfo.Name);
            }
            catch (DestinationException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new DestinationException(7000, LocalStrings.BoxDestinationException, ex);
            }
            finally
            {
                if (!isActivated)
                    connection.IsActive = false;
            }
        }

        public override string TestSuccessfullyText
        {
            get
            {
                return LocalStrings.BoxcomDestinationTestSuccess;
            }
        }

        public override string TestTitle
        {
            get
            {
                return LocalStrings.BoxcomDestinationTestTitle;
            }
        }
    }
}
