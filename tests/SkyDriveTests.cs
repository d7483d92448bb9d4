/*
 * Checks the OneDrive destination against both API types, Live and Graph. Each test signs in
 * first, then drives the destination through the program's commands or through the object
 * CreateDestination returns. xUnit makes a new instance for each test, so every test gets its own
 * job file and a unique remote path. The constructor saves the configuration to the job file
 * first. SignIn then stores the tokens in that same configuration object, and a job loaded later
 * reads them from there, as the token-refresh test shows by reading them back.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using MySqlBF;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.SkyDrive;
using Net.Tortevik.Destination.SkyDrive.Business;
using Net.Tortevik.Destination.SkyDrive.Graph;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Back.Tests
{
    public class SkyDriveTests
    {
        private readonly string _jobFile = Tools.TempFile("onedrive.xml");
        private readonly string _path = "backups-" + Guid.NewGuid().ToString("N");
        private readonly SkyDriveDestinationConfiguration _configuration;

        public SkyDriveTests()
        {
            _configuration = new SkyDriveDestinationConfiguration {Path = _path};
            Tools.SaveJob(_jobFile, _configuration);
        }

        /// <summary>
        /// Signs in at the API's stand-in with the code its authorize page shows and stores the tokens
        /// as the configuration does after a sign-in.
        /// </summary>
        private void SignIn(OneDriveApiType apiType)
        {
            // Live and Graph use different sign-in base addresses and paths:
            // "oauth20_authorize.srf"/"oauth20_token.srf" for Live, and
            // "common/oauth2/v2.0/authorize"/"token" for Graph.
            string login = Tools.Setting(apiType == OneDriveApiType.Live ? "SKYDRIVE_LIVE_LOGIN_URI" : "SKYDRIVE_GRAPH_LOGIN_URI");
            string prefix = login + (apiType == OneDriveApiType.Live ? "/oauth20_" : "/common/oauth2/v2.0/");
            using (var client = new WebClient())
            {
                string page = client.DownloadString(prefix + (apiType == OneDriveApiType.Live ? "authorize.srf" : "authorize"));
                // The authorization code is the first bold word on the authorize page; it is
                // exchanged for tokens with an authorization_code grant, and the JSON reply is
                // stored.
                var form = new NameValueCollection
                               {
                                   {"grant_type", "authorization_code"},
                                   {"code", Regex.Match(page, "<b>(\\w+)</b>").Groups[1].Value}
                               };
                byte[] reply = client.UploadValues(prefix + (apiType == OneDriveApiType.Live ? "token.srf" : "token"), form);
                _configuration.SaveAuthInfo(JObject.Parse(Encoding.UTF8.GetString(reply)), apiType);
            }
        }

        [Theory]
        [InlineData(OneDriveApiType.Live, "Live User", typeof (SkyDriveDestination))]
        [InlineData(OneDriveApiType.Graph, "Graph User", typeof (OneDriveGraphDestination))]
        public void TextShowsTheSignedInUserAndThePath(OneDriveApiType apiType, string user, Type destinationType)
        {
            SignIn(apiType);

            Assert.IsType(destinationType, Program.LoadJob(_jobFile).Destinations[0].CreateDestination());
            // The first line of the "text" output has the form "1. OneDrive: <user>: <path>", and
            // TrimEnd drops any trailing '\r' before comparing.
            Assert.Equal(string.Format("1. OneDrive: {0}: {1}", user, _path), Tools.Run("text", _jobFile).Split('\n')[0].TrimEnd());
        }

        [Theory]
        [InlineData(OneDriveApiType.Live)]
        [InlineData(OneDriveApiType.Graph)]
        public void BackedUpFileIsListedVerifiedAndDeleted(OneDriveApiType apiType)
        {
            SignIn(apiType);
            string localFile = Tools.LocalFile("db.sql", "12345");
            IBackupDestination destination = Program.LoadJob(_jobFile).Destinations[0].CreateDestination();
            // A licensed level of 2 is set so the backup is allowed; the Live check test shows
            // that a destination loaded without this description is refused.
            destination.Configuration.JobDescription = new JobDescription {ExecutionMode = ApplicationExecutionMode.Licensed, LicenseLevel = 2};
            Program.Backup(destination, new FileInfo(localFile), "nested/deeper", new StringWriter());
            Program.Backup(destination, new FileInfo(Tools.LocalFile("notes.txt", "n")), "nested/deeper", new StringWriter());

            Assert.StartsWith("db.sql\tFile", Tools.Run("list", _jobFile, "1", "nested/deeper", "*.sql"));
            // Two files were backed up, so "*" lists two lines while "*.sql" lists only db.sql.
            Assert.Equal(2, Tools.Run("list", _jobFile, "1", "nested/deeper", "*").Trim().Split('\n').Length);
            Assert.Contains("Verified", Tools.Run("verify", _jobFile, "1", localFile, "nested/deeper/db.sql"));
            // The file is rewritten from 5 bytes to 7, so verify now reports the remote size "5"
            // as a mismatch.
            File.WriteAllText(localFile, "1234567");
            Assert.Contains("OneDrive remote file size \"5\" does not match local file \"db.sql\".",
                            Tools.Run("verify", _jobFile, "1", localFile, "nested/deeper/db.sql"));

            Tools.Run("delete", _jobFile, "1", "nested/deeper/db.sql");
            Assert.Empty(Tools.Run("list", _jobFile, "1", "nested/deeper", "*.sql"));
        }

        [Theory]
        [InlineData(OneDriveApiType.Live)]
        [InlineData(OneDriveApiType.Graph)]
        public void DestinationTestPasses(OneDriveApiType apiType)
        {
            SignIn(apiType);

            Assert.Contains("OneDrive destination test: OneDrive destination is available for use.", Tools.Run("test", _jobFile, "1"));
            // The destination test must leave nothing behind at the root of the path.
            Assert.Empty(Tools.Run("list", _jobFile, "1", "", "*"));
        }

        [Theory]
        [InlineData(OneDriveApiType.Live)]
        [InlineData(OneDriveApiType.Graph)]
        public void ExpiredTokenIsRefreshedAndStored(OneDriveApiType apiType)
        {
            SignIn(apiType);
            var info = _configuration.ConfigurationInfo;
            string accessToken = info.LoadExternalCommonData("Info.AccessToken", null);
            // Setting the expiry in the past makes the stored token count as expired. Running
            // "text" must then fetch a new token and store it with a future expiry and the same
            // API type.
            info.SaveExternalCommonData("Info.AccessTokenExpirationUtc", "2000-01-01T00:00:00");

            Assert.Contains("OneDrive: ", Tools.Run("text", _jobFile));
            Assert.NotEqual(accessToken, info.LoadExternalCommonData("Info.AccessToken", null));
            Assert.True(DateTime.Parse(info.LoadExternalCommonData("Info.AccessTokenExpirationUtc", null)) > DateTime.UtcNow);
            Assert.Equal(apiType.ToString(), info.LoadExternalCommonData("Info.ApiType", null));
        }

        [Fact]
        public void LiveCheckExecutionRefusesTrialBelowLevelTwo()
        {
            SignIn(OneDriveApiType.Live);
            string message;

            Assert.False(Program.LoadJob(_jobFile).Destinations[0].CreateDestination().CheckExecution(out message));
            Assert.StartsWith("You need at least \"Level 2\" license", message);
            // The backup command fails with an exception whose message is the same text
            // CheckExecution returned.
            var error = Assert.Throws<InvalidOperationException>(() => Tools.Run("backup", _jobFile, "1", Tools.LocalFile("db.sql", "1")));
            Assert.Equal(message, error.Message);
        }

        [Fact]
        public void WithoutATokenConsistencyReportsAuth()
        {
            // No SignIn happens here, so no token is stored.
            Assert.Contains("Error auth: Authorization required", Tools.Run("text", _jobFile));
        }
    
        [Fact]
        public void AnOpenLiveConnectionKeepsTheTokenItOpenedWith()
        {
            // The connection is made active before the stored token is overwritten. The search
            // uses the files object taken earlier, succeeds and returns nothing, which shows it
            // kept the token the connection opened with.
            SignIn(OneDriveApiType.Live);
            IBackupDestination destination = Program.LoadJob(_jobFile).Destinations[0].CreateDestination();
            IDestinationFiles files = destination.Files;
            destination.Connection.IsActive = true;
            _configuration.ConfigurationInfo.SaveExternalCommonData("Info.AccessToken", "forged");

            Assert.Empty(files.Search("", "*"));
        }

        [Fact]
        public void GraphTokenNeverIssuedFailsTheSearch()
        {
            SignIn(OneDriveApiType.Graph);
            // For Graph, the overwritten token does reach the request. The list command then fails
            // with DestinationFilesSearchError, and the server's InvalidAuthenticationToken error
            // becomes the inner exception.
            _configuration.ConfigurationInfo.SaveExternalCommonData("Info.AccessToken", "forged");

            var error = Assert.Throws<DestinationException>(() => Tools.Run("list", _jobFile, "1"));
            Assert.Equal((int) DestinationError.DestinationFilesSearchError, error.Code);
            Assert.Contains("InvalidAuthenticationToken", error.InnerException.Message);
        }
    }
}
