/*
 * Drives the Azure Storage destination through the program's own commands (backup, verify, delete,
 * test) via Tools.Run, and checks the results with Tools.ListedNames or the command output. The
 * constructor writes a job file whose account and key come from the AZURITE_ACCOUNT and
 * AZURITE_KEY settings. Its container name is new for each test instance, and xUnit builds a fresh
 * instance per test, so each test starts from an empty container. The container-name, license and
 * keep-rule tests work on configuration objects directly and do not depend on what is stored.
 */
using System;
using System.IO;
using System.Linq;
using MySqlBF;
using Net.Tortevik.Destination.AzureStorage;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Data;
using Xunit;

namespace Back.Tests
{
    public class AzureStorageTests
    {
        private readonly string _jobFile = Tools.TempFile("azure.xml");

        public AzureStorageTests()
        {
            Tools.SaveJob(_jobFile, new AzureStorageConfiguration
                                        {
                                            AccountName = Tools.Setting("AZURITE_ACCOUNT"),
                                            AccessKey = Tools.Setting("AZURITE_KEY"),
                                            ContainerName = "c" + Guid.NewGuid().ToString("N"),
                                            Path = "daily",
                                            UseHttps = false
                                        });
        }

        [Fact]
        public void BackedUpFilesAreListedByMask()
        {
            Tools.Run("backup", _jobFile, "1", Tools.LocalFile("db1.sql", "one"));
            // The last argument is the remote subfolder, so db2.sql lands under nested and the
            // root listings below do not see it.
            Tools.Run("backup", _jobFile, "1", Tools.LocalFile("db2.sql", "two"), "nested");
            Tools.Run("backup", _jobFile, "1", Tools.LocalFile("notes.txt", "three"));

            // Masks use * for any run and ? for one character: "*.sql" matches only db1.sql at the
            // root, "no?es.*" matches notes.txt, and "db?.txt" matches nothing because both db
            // files end in .sql.
            Assert.Equal(new[] {"db1.sql"}, Tools.ListedNames(_jobFile, "", "*.sql"));
            Assert.Equal(new[] {"notes.txt"}, Tools.ListedNames(_jobFile, "", "no?es.*"));
            Assert.Empty(Tools.ListedNames(_jobFile, "", "db?.txt"));
            Assert.Equal(new[] {"db2.sql"}, Tools.ListedNames(_jobFile, "nested", "*"));
        }

        [Fact]
        public void VerifyReportsADifferentSize()
        {
            string localFile = Tools.LocalFile("db.sql", "12345");
            Tools.Run("backup", _jobFile, "1", localFile);
            Assert.Contains("Verified", Tools.Run("verify", _jobFile, "1", localFile));

            File.WriteAllText(localFile, "1234567");
            // The remote copy keeps the 5 bytes of "12345" while the local file now holds the 7 of
            // "1234567", and verify names both sizes.
            Assert.Contains("The remote file has 5 bytes, the local file 7 bytes.", Tools.Run("verify", _jobFile, "1", localFile));
        }

        [Fact]
        public void DeleteRemovesOneFile()
        {
            Tools.Run("backup", _jobFile, "1", Tools.LocalFile("a.sql", "a"));
            Tools.Run("backup", _jobFile, "1", Tools.LocalFile("b.sql", "b"));

            Tools.Run("delete", _jobFile, "1", "a.sql");

            Assert.Equal(new[] {"b.sql"}, Tools.ListedNames(_jobFile, "", "*"));
        }

        [Fact]
        public void DestinationTestPasses()
        {
            Assert.Contains("The Azure Storage destination works.", Tools.Run("test", _jobFile, "1"));
            // The test command must leave nothing behind in the container.
            Assert.Empty(Tools.ListedNames(_jobFile, "", "*"));
        }

        [Fact]
        public void JobFileKeepsTheKeyEncryptedAndTheType()
        {
            string text = File.ReadAllText(_jobFile);
            // The job file records the configuration's full type name, which lets LoadJob give
            // back the same class below, and the access key does not appear there as plain text.
            Assert.Contains("Type=\"" + typeof (AzureStorageConfiguration).FullName + "\"", text);
            Assert.DoesNotContain(Tools.Setting("AZURITE_KEY"), text);

            var configuration = Assert.IsType<AzureStorageConfiguration>(Program.LoadJob(_jobFile).Destinations.Single());
            // Loading turns the stored key back into its original value.
            Assert.Equal(Tools.Setting("AZURITE_KEY"), configuration.AccessKey);
            Assert.Equal("daily", configuration.Path);
        }

        [Fact]
        public void EachContainerNameRuleHasItsMessage()
        {
            var configuration = new AzureStorageConfiguration {AccountName = "a", AccessKey = "k", JobDescription = Program.JobDescription};
            IDestinationConsistency consistency = configuration.CreateDestination().Consistency;
            // One consistency object is reused: each call sets the name, reruns CheckConsistency
            // and returns the message codes sorted. The expectations hold only if each run reports
            // just the current name's messages.
            Func<string, string[]> codes = name =>
                {
                    configuration.ContainerName = name;
                    consistency.CheckConsistency();
                    return consistency.Messages.Select(x => x.Code).OrderBy(x => x).ToArray();
                };

            Assert.Equal(new[] {"containerName-Empty"}, codes(""));
            Assert.Equal(new[] {"containerName-Length"}, codes("ab"));
            // "Backups" yields two codes, Case for its capital letter and Rule as well. "my--box"
            // with its doubled hyphen yields Rule alone, and "my-box1" yields none.
            Assert.Equal(new[] {"containerName-Case", "containerName-Rule"}, codes("Backups"));
            Assert.Equal(new[] {"containerName-Rule"}, codes("my--box"));
            Assert.Empty(codes("my-box1"));
        }

        [Fact]
        public void CheckExecutionRefusesLicensedBelowLevelThree()
        {
            var configuration = new AzureStorageConfiguration {JobDescription = Program.JobDescription};
            string message;
            Assert.True(configuration.CreateDestination().CheckExecution(out message));

            // Program.JobDescription passes; a Licensed job at level 2 is refused with a message
            // asking for Level 3.
            configuration.JobDescription = new JobDescription {ExecutionMode = ApplicationExecutionMode.Licensed, LicenseLevel = 2};
            Assert.False(configuration.CreateDestination().CheckExecution(out message));
            Assert.Contains("You need at least \"Level 3\" license", message);
        }

        [Fact]
        public void KeepInfoKeepsOnlyRecentBackups()
        {
            var now = DateTime.Now;
            Func<DateTime, FileType, IRemoteFileInfo> file = (date, type) => new DefaultRemoteFileInfo
                {
                    Type = type,
                    Attributes = new DefaultRemoteFileAttributes {UpdatedDateTime = date}
                };
            var keepInfo = new KeepInfo {Enabled = true, Days = 7};

            // With Days = 7 a file exactly 7 days old is still kept and one 8 days old is not.
            // Folders are kept whatever their age, and a disabled KeepInfo keeps a 30-day-old
            // file.
            Assert.True(keepInfo.Keeps(file(now.AddDays(-7), FileType.File), now));
            Assert.False(keepInfo.Keeps(file(now.AddDays(-8), FileType.File), now));
            Assert.True(keepInfo.Keeps(file(now.AddDays(-8), FileType.Folder), now));
            Assert.True(new KeepInfo {Enabled = false, Days = 7}.Keeps(file(now.AddDays(-30), FileType.File), now));
            // UTC times (OneDrive, Dropbox) against the local now: tests/run sets a time zone far from UTC
            keepInfo.Days = 1;
            // DateTime.UtcNow values carry DateTimeKind.Utc. With Days = 1 a file 12 hours old
            // must be kept and one 30 hours old dropped, which holds in a zone far from UTC only
            // if Keeps brings both times to one base.
            Assert.True(keepInfo.Keeps(file(DateTime.UtcNow.AddHours(-12), FileType.File), now));
            Assert.False(keepInfo.Keeps(file(DateTime.UtcNow.AddHours(-30), FileType.File), now));
        }
    }
}
