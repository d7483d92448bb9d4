/*
 * Tests the Dropbox destination. Field initializers run before the constructor, so each instance
 * first signs in through the OAuth 1 steps in SignIn. It then saves a job holding that access
 * token and secret, by default with an OAuth 2 token derived from them, pointed at a folder of its
 * own. Most tests run the program's commands through Tools.Run; others call the service API via
 * DropboxDestinationConnection.GetApi to check a stored size, build a destination from the loaded
 * job to upload directly, or drive the configuration control. SaveJob lets a test replace the job
 * with forged, empty or OAuth 1-only credentials, or with the root folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using MySqlBF;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Dropbox;
using Net.Tortevik.Destination.Dropbox.Controls;
using Spring.Social.Dropbox.Api;
using Spring.Social.OAuth1;
using Xunit;

namespace Back.Tests
{
    public class DropboxTests
    {
        private readonly string _folder = "t" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// C# runs field initializers in declaration order before the constructor body, so the
        /// token exists when the constructor saves the job.
        /// </summary>
        private readonly OAuthToken _accessToken = SignIn();
        private readonly string _jobFile = Tools.TempFile("dropbox.xml");

        public DropboxTests()
        {
            SaveJob(_accessToken.Value, _accessToken.Secret, true);
        }

        /// <summary>
        /// The sign-in steps of the configuration control: a request token, its authorize page (opened, which
        /// approves it), the access token.
        /// </summary>
        private static OAuthToken SignIn()
        {
            string url;
            OAuthToken requestToken;
            DropboxDestinationConnection.FetchAuthorizeUrl(out url, out requestToken);
            using (var client = new WebClient())
            {
                client.DownloadString(url);
            }
            return DropboxDestinationConnection.GetAccessToken(requestToken, null);
        }

        /// <summary>
        /// A job with one Dropbox destination in the folder (the test's own by default); with oauth2, the OAuth 2
        /// token the control keeps too.
        /// </summary>
        private void SaveJob(string token, string secret, bool oauth2, string folder = null)
        {
            Tools.SaveJob(_jobFile, new DropboxDestinationConfiguration
                                        {
                                            AccessToken = token,
                                            AccessSecret = secret,
                                            Auth2Token = oauth2 ? DropboxAuthorization.GetTokenFromOAuth1(DropboxDestinationConnection.GetApi(token, secret)) : null,
                                            Path = folder ?? _folder
                                        });
        }

        [Fact]
        public void SignedInJobShowsTheDisplayName()
        {
            // The shown path puts Apps/Backup/ before the job's folder.
            Assert.Equal("1. Dropbox: Dropbox Stand-in User: Apps/Backup/" + _folder, Tools.Run("text", _jobFile).Trim());
        }

        [Fact]
        public void BackupUploadsInChunksAndSearchFindsItsSize()
        {
            string localFile = Tools.TempFile("big.sql");
            // 4 * 1024 * 1024 + 1000 = 4,194,304 + 1000 = 4,195,304 bytes, just past 4 MiB, the
            // size the test expects to go up in chunks.
            File.WriteAllBytes(localFile, new byte[4 * 1024 * 1024 + 1000]);

            // beside files whose names the search matches too
            Tools.Run("backup", _jobFile, "1", Tools.LocalFile("mybig.sql", "a"));
            Tools.Run("backup", _jobFile, "1", Tools.LocalFile("big.sql", "b"), "nested");

            Assert.Contains("Uploaded Dropbox:big.sql", Tools.Run("backup", _jobFile, "1", localFile));

            // The search also returns mybig.sql and nested/big.sql, so Single picks the entry
            // whose path is exactly the folder's big.sql.
            Entry found = DropboxDestinationConnection.GetApi(_accessToken.Value, _accessToken.Secret).Search(_folder, "big.sql")
                .Single(x => x.Path == "/" + _folder + "/big.sql");
            Assert.Equal(4 * 1024 * 1024 + 1000, found.Bytes);
        }

        [Fact]
        public void BackedUpFilesAreListedByMask()
        {
            Tools.Run("backup", _jobFile, "1", Tools.LocalFile("db1.sql", "one"));
            Tools.Run("backup", _jobFile, "1", Tools.LocalFile("db2.sql", "two"), "nested");
            Tools.Run("backup", _jobFile, "1", Tools.LocalFile("notes.txt", "three"));

            Assert.Equal(new[] {"db1.sql"}, Tools.ListedNames(_jobFile, "", "*.sql"));
            Assert.Equal(new[] {"notes.txt"}, Tools.ListedNames(_jobFile, "", "no?es.*"));
            Assert.Equal(new[] {"db2.sql"}, Tools.ListedNames(_jobFile, "nested", "*"));

            // a job with no folder lists the root, beside the other tests' folders
            SaveJob(_accessToken.Value, _accessToken.Secret, true, "");
            Tools.Run("backup", _jobFile, "1", Tools.LocalFile(_folder + ".sql", "four"));
            string[] names = Tools.ListedNames(_jobFile, "", "*.sql");
            Assert.Contains(_folder + ".sql", names);
            Assert.All(names, x => Assert.EndsWith(".sql", x));
        }

        [Fact]
        public void VerifyReportsADifferentSize()
        {
            string localFile = Tools.LocalFile("db.sql", "12345");
            Tools.Run("backup", _jobFile, "1", localFile);
            Assert.Contains("Verified", Tools.Run("verify", _jobFile, "1", localFile));

            File.WriteAllText(localFile, "1234567");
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
            Assert.Contains("Dropbox destination test: The Dropbox destination works.", Tools.Run("test", _jobFile, "1"));
            Assert.Empty(Tools.ListedNames(_jobFile, "", "*"));
        }

        [Fact]
        public void TokenNeverIssuedIsRefusedAsTheClosedApi()
        {
            // Credentials the service never issued, and no OAuth 2 token: the OAuth 1 call is
            // rejected with 401. The program wraps that as code 512 with the API-closed message
            // and keeps the API error as the base exception.
            SaveJob("forged", "forged", false);

            var error = Assert.Throws<DestinationException>(() => Tools.Run("list", _jobFile, "1"));

            Assert.Equal(512, error.Code);
            Assert.Equal("Dropbox.Api1 is closed.", error.Message);
            Assert.Contains("401", Assert.IsType<DropboxApiException>(error.GetBaseException()).Message);
        }

        [Fact]
        public void CommitOfAnotherSizeIsReported()
        {
            // the file grows after the backup read its length: the commit gives the size sent
            SaveJob(_accessToken.Value, _accessToken.Secret, false);
            // FileInfo caches its data on first access, so reading Length here fixes 5 in this
            // object. After the file is rewritten to 7 bytes it still reports 5 until refreshed.
            var localFile = new FileInfo(Tools.LocalFile("growing.sql", "12345"));
            Assert.Equal(5, localFile.Length);
            File.WriteAllText(localFile.FullName, "1234567");
            IBackupDestination destination = Program.LoadJob(_jobFile).Destinations.Single().CreateDestination();
            // The freshly created destination may be busy, so the test waits until it is idle
            // before marking the connection active and calling the upload directly.
            while (destination.IsBusy)
            {
                Thread.Sleep(100);
            }
            destination.Connection.IsActive = true;

            var error = Assert.Throws<DestinationException>(() => destination.Files.UploadFile(localFile, "growing.sql"));

            // The error code and message report the mismatch between the size committed and the
            // length the FileInfo read earlier.
            Assert.Equal(5009, error.Code);
            Assert.Equal("The size of the remote file \"growing.sql\" differs from that of the local file \"growing.sql\".",
                         error.Message);
        }

        [Fact]
        public void TheConfigurationControlShowsTheProfileOfTheLastConfigurationItIsGiven()
        {
            // Both configurations share one token, so only object identity tells them apart: the
            // profile control must hold the second one after the control is handed both.
            var first = new DropboxDestinationConfiguration {AccessToken = _accessToken.Value, AccessSecret = _accessToken.Secret};
            var other = new DropboxDestinationConfiguration {AccessToken = _accessToken.Value, AccessSecret = _accessToken.Secret};
            var control = (IConfigurationControl)first.ConfigurationControl;
            control.Configuration = first;
            control.Configuration = other;

            var profile = (ProfileControl)((Control)control).Controls.Find("ProfileControl", true).Single();
            Assert.Same(other, profile.Destination.Configuration);
        }

        [Fact]
        public void WithoutTokenAndSecretConsistencyReportsAuth()
        {
            // An empty token and secret give the not-signed-in name and an Error-level auth
            // message in the text output.
            SaveJob("", "", false);

            string text = Tools.Run("text", _jobFile);

            Assert.Contains("1. Dropbox: Dropbox (not signed in)", text);
            Assert.Contains("Error auth: The Dropbox destination is not authorized", text);
        }
    }
}
