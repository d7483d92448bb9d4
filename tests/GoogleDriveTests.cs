/*
 * Tests the Google Drive destination. Signing in is per test: SignIn creates a destination and
 * handles OnInitializeAuthorization by fetching the sign-in page and handing its code to
 * ProcessUserAuthorization. It then waits until the destination is idle and only then saves the
 * job. The configuration field gives each instance a guid-named backup folder, and tests that
 * never sign in check the consistency message and execution limits. PutFile bypasses the program
 * to create files with chosen modification dates in a folder the program already made, finding it
 * through the folder id the configuration keeps.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Com.Tortevik.Destination.GoogleDrive;
using MySqlBF;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Data;
using Xunit;

namespace Back.Tests
{
    public class GoogleDriveTests
    {
        private readonly string _jobFile = Tools.TempFile("googledrive.xml");
        private readonly GoogleDriveDestinationConfiguration _configuration = new GoogleDriveDestinationConfiguration
            {
                Path = "Backups-" + Guid.NewGuid().ToString("N"),
                ChunkSizeMultiplier = 1,
                JobDescription = Program.JobDescription
            };

        /// <summary>
        /// Signs the configuration in as its control does (the code the stand-in's sign-in page shows is pasted)
        /// and saves the job.
        /// </summary>
        private void SignIn()
        {
            IBackupDestination destination = _configuration.CreateDestination();
            var connection = (GoogleDriveDestinationConnection)destination.Connection;
            connection.OnInitializeAuthorization += (sender, e) =>
                {
                    string page = new WebClient().DownloadString(e.AuthUri);
                    // The pattern takes everything after the first "code=" up to the next '<', and
                    // the result passed back through e.Result completes the authorization.
                    e.Result = e.Client.ProcessUserAuthorization(Regex.Match(page, "code=([^<]+)").Groups[1].Value, e.State);
                };
            connection.CreateAuthorization();
            // Waits while the destination reports busy, so the job is saved only after the sign-in
            // work has finished.
            while (destination.IsBusy)
            {
                Thread.Sleep(100);
            }
            Tools.SaveJob(_jobFile, _configuration);
        }

        [Fact]
        public void SignInWithACodeShowsTheUser()
        {
            SignIn();
            Assert.Contains("1. Google Drive: Stand-in User: " + _configuration.Path, Tools.Run("text", _jobFile));
        }

        /// <summary>Puts a file into a folder under the backup folder, as last modified the given days ago.</summary>
        private void PutFile(string folder, string title, int days)
        {
            using (var client = new WebClient {BaseAddress = Tools.Setting("GOOGLEDRIVE_DRIVE_URI")})
            {
                client.Headers[HttpRequestHeader.Authorization] = "Bearer " + _configuration.ConfigurationInfo.LoadExternalCommonData("Info.AccessToken", "");
                // Starts at the backup folder id the configuration keeps and walks down one
                // segment at a time, taking the first id in each query reply; a segment that is
                // not found leaves an empty id.
                string id = _configuration.ConfigurationInfo.LoadExternalCommonData("Files.BackupId", "");
                foreach (string name in folder.Split('/'))
                {
                    id = Regex.Match(client.DownloadString($"files?q=title = '{name}' and '{id}' in parents"), "\"id\":\"(\\w+)\"").Groups[1].Value;
                }
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                // Creates a file from metadata alone, titled and parented as given, with
                // modifiedDate set the given days back in UTC. For days = 5 that is past a 2-day
                // keep limit; for days = 1 it is not.
                client.UploadString("files", $"{{\"title\":\"{title}\",\"parents\":[{{\"id\":\"{id}\"}}],\"modifiedDate\":\"{DateTime.UtcNow.AddDays(-days):yyyy-MM-ddTHH:mm:ssZ}\"}}");
            }
        }

        [Fact]
        public void BackupInChunksIntoANestedPathIsListedAndDeletesExpiredBackups()
        {
            // Set before SignIn so the saved job carries the keep rule.
            _configuration.KeepInfo = new KeepInfo {Enabled = true, Days = 2};
            SignIn();
            Assert.Contains("Uploaded Google Drive:nested/deep/db.sql",
                            Tools.Run("backup", _jobFile, "1", Tools.LocalFile("db.sql", new string('x', 600 * 1024)), "nested/deep"));
            PutFile("nested/deep", "old.sql", 5);
            PutFile("nested/deep", "recent.sql", 1);

            string output = Tools.Run("backup", _jobFile, "1", Tools.LocalFile("db2.sql", "x"), "nested/deep");

            Assert.Contains("Deleted Google Drive:nested/deep/old.sql", output);
            Assert.Equal(new[] {"db.sql", "db2.sql", "recent.sql"}, Tools.ListedNames(_jobFile, "nested/deep", "*").OrderBy(x => x));
            // The root holds only the nested folder and gives no names, and a folder that does not
            // exist lists as empty rather than failing.
            Assert.Empty(Tools.ListedNames(_jobFile, "", "*"));
            Assert.Empty(Tools.ListedNames(_jobFile, "nested/missing", "*"));
        }

        [Fact]
        public void VerifyReportsADifferentSize()
        {
            SignIn();
            string localFile = Tools.LocalFile("db.sql", "xxxxx");
            Tools.Run("backup", _jobFile, "1", localFile);
            Assert.Contains("Verified", Tools.Run("verify", _jobFile, "1", localFile));

            File.WriteAllBytes(localFile, new byte[7]);
            // Seven zero bytes replace the five uploaded characters, and this destination reports
            // the change in its own words.
            Assert.Contains("is not the same as it was uploaded", Tools.Run("verify", _jobFile, "1", localFile));
        }

        [Fact]
        public void DeleteRemovesOneFile()
        {
            SignIn();
            Tools.Run("backup", _jobFile, "1", Tools.LocalFile("a.sql", "x"));
            Tools.Run("backup", _jobFile, "1", Tools.LocalFile("b.sql", "x"));

            Tools.Run("delete", _jobFile, "1", "a.sql");

            Assert.Equal(new[] {"b.sql"}, Tools.ListedNames(_jobFile, "", "*"));
        }

        [Fact]
        public void DestinationTestPasses()
        {
            SignIn();
            Assert.Contains("„Google Drive“ destination has been successfully validated!", Tools.Run("test", _jobFile, "1"));
            Assert.Empty(Tools.ListedNames(_jobFile, "", "*"));
        }

        [Fact]
        public void AFileLargerThanTheFreeSpaceIsNotUploaded()
        {
            SignIn();
            string localFile = Tools.TempFile("huge.sql");
            using (var stream = File.Create(localFile))
            {
                // 15L keeps the product in long: 15 * 1024^3 = 16,106,127,360 exceeds int, and it
                // is the length the message quotes. The backup must fail without leaving anything
                // in the folder.
                stream.SetLength(15L * 1024 * 1024 * 1024);
            }

            var exception = Assert.Throws<DestinationException>(() => Tools.Run("backup", _jobFile, "1", localFile));
            Assert.Contains("Failed to upload file \"huge.sql\". File length: 16106127360. Free space on Drive:", exception.InnerException.Message);
            Assert.Empty(Tools.ListedNames(_jobFile, "", "*"));
        }

        [Fact]
        public void AKeptFolderIdTheServerDoesNotKnowMakesTheFolderAgain()
        {
            SignIn();
            // Files.BackupPath matches the configured path, pairing it with a folder id the server
            // does not know. The backup must make the folder again and keep its new id.
            _configuration.ConfigurationInfo.SaveExternalCommonData("Files.BackupPath", _configuration.Path);
            _configuration.ConfigurationInfo.SaveExternalCommonData("Files.BackupId", "missing");

            Tools.Run("backup", _jobFile, "1", Tools.LocalFile("db.sql", "x"));

            Assert.NotEqual("missing", _configuration.ConfigurationInfo.LoadExternalCommonData("Files.BackupId", ""));
            Assert.Equal(new[] {"db.sql"}, Tools.ListedNames(_jobFile, "", "*"));
        }

        [Fact]
        public void WithoutATokenTheConsistencyReportsAuth()
        {
            // Saved without SignIn, so there is no token.
            Tools.SaveJob(_jobFile, _configuration);

            Assert.Contains("Error auth: Consistency verification unauthorized.", Tools.Run("text", _jobFile));
        }

        [Fact]
        public void CheckExecutionRefusesJobsBelowLevelOne()
        {
            string message;
            Assert.True(_configuration.CreateDestination().CheckExecution(out message));

            // Program.JobDescription passes; a Job-mode description at level 0 is refused with the
            // Free-version message.
            _configuration.JobDescription = new JobDescription {ExecutionMode = ApplicationExecutionMode.Job, LicenseLevel = 0};
            Assert.False(_configuration.CreateDestination().CheckExecution(out message));
            Assert.StartsWith("The Free version is limited to", message);
        }
    }
}
