/*
 * Tests the Box destination against a service reached through the BOXCOM_* settings and Tools.Get
 * paths. Each test instance signs in from its constructor: SignInCode reads the code off the
 * authorize page, RequestToken trades it at the token URL, and SaveAuthToken keeps the reply. The
 * job is then saved with a folder path unique to the instance. The tests run the program's
 * commands through Tools.Run, while StoredItem and PutFile go to the service directly to inspect
 * items by name or to plant files with a chosen modification date.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Net.Tortevik.Destination.Boxcom;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Data;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Back.Tests
{
    /// <summary>
    /// The Box destination against its stand-in (stubs/StandIns/Box.cs): each test signs in with a code from the
    /// stand-in's authorize page and backs up into a folder of its own.
    /// </summary>
    public class BoxcomTests
    {
        /// <summary>
        /// PutFile takes the segment after "box-tests/" as the folder's name and looks it up by
        /// name across all items, so that last segment must stay unique per test.
        /// </summary>
        private readonly string _path = "box-tests/" + Guid.NewGuid().ToString("N");
        private readonly string _jobFile = Tools.TempFile("box.xml");
        private readonly BoxcomDestinationConfiguration _configuration = new BoxcomDestinationConfiguration();

        public BoxcomTests()
        {
            _configuration.Path = _path;
            // The token reply is parsed and stored on the configuration before the job is saved;
            // PutFile and the refresh test read the access token back from it.
            _configuration.SaveAuthToken(JObject.Parse(RequestToken("authorization_code", "code", SignInCode())));
            Tools.SaveJob(_jobFile, _configuration);
        }

        /// <summary>
        /// What the user pastes into AuthCodeForm: the code the stand-in's authorize page shows.
        /// </summary>
        private static string SignInCode()
        {
            string page = Tools.Get("/box/app/api/oauth2/authorize?state=box&response_type=code&client_id=YOUR_CLIENT_ID");
            // The lazy group takes the text between the first <code> and </code>; with no match
            // the result is an empty string.
            return Regex.Match(page, "<code>(.*?)</code>").Groups[1].Value;
        }

        private static string RequestToken(string grantType, string name, string value)
        {
            // UploadValues posts the fields as a form. WebClient throws WebException for an error
            // status, which the refresh test relies on to see a refused token request.
            using (var client = new WebClient())
            {
                var form = new NameValueCollection
                    {
                        {"grant_type", grantType}, {name, value}, {"client_id", "YOUR_CLIENT_ID"}, {"client_secret", "YOUR_CLIENT_SECRET"}
                    };
                return Encoding.UTF8.GetString(client.UploadValues(Tools.Setting("BOXCOM_AUTH_TOKEN_URL"), form));
            }
        }

        private static JToken StoredItem(string name)
        {
            // Looks through the /box/items array by name and returns null when nothing matches.
            // SingleOrDefault throws if two items share the name, which is why the tests that call
            // this use guid-based names.
            return JArray.Parse(Tools.Get("/box/items")).SingleOrDefault(x => (string)x["name"] == name);
        }

        /// <summary>Uploads a file into the job's folder straight to the stand-in, as modified the given days ago.</summary>
        private void PutFile(string name, double days)
        {
            // The multipart form carries the name, the parent folder id, a UTC modification time
            // the given days back and a one-byte body. The request uses the stored access token,
            // and EnsureSuccessStatusCode turns a failed upload into an exception.
            using (var client = new HttpClient())
            using (var form = new MultipartFormDataContent
                {
                    {new StringContent(name), "filename"}, {new StringContent((string)StoredItem(_path.Split('/')[1])["id"]), "parent_id"},
                    {new StringContent(DateTime.UtcNow.AddDays(-days).ToString("yyyy-MM-ddTHH:mm:ssZ")), "content_modified_at"},
                    {new ByteArrayContent(new byte[1]), "file", name}
                })
            {
                client.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue("Bearer", _configuration.ConfigurationInfo.LoadExternalCommonData("Info.AccessToken", ""));
                client.PostAsync(Tools.Setting("BOXCOM_UPLOAD_URI") + "/files/content", form).Result.EnsureSuccessStatusCode();
            }
        }

        [Fact]
        public void SignedInTextShowsUserAndPath()
        {
            // The text command prints the destination number, the service, the signed-in user name
            // and the path on one line.
            Assert.Equal("1. Box: Stand-in User: " + _path, Tools.Run("text", _jobFile).Trim());
        }

        [Fact]
        public void BackupIntoNestedPathCreatesTheFolders()
        {
            // A two-level path on a fresh folder has to create both nested and deeper; the list
            // output for nested shows deeper as a tab-separated Folder row.
            Tools.Run("backup", _jobFile, "1", Tools.LocalFile("db.sql", "one"), "nested/deeper");

            Assert.Equal(new[] {"db.sql"}, Tools.ListedNames(_jobFile, "nested/deeper", "*"));
            Assert.Contains("deeper\tFolder", Tools.Run("list", _jobFile, "1", "nested"));
        }

        [Fact]
        public void BackupDeletesTheExpiredBackupsBesideIt()
        {
            _configuration.KeepInfo = new KeepInfo {Enabled = true, Days = 2};
            Tools.SaveJob(_jobFile, _configuration);
            // This first backup creates the job's folder, which PutFile must find by name before
            // it can plant files in it.
            Tools.Run("backup", _jobFile, "1", Tools.LocalFile("db.sql", "x"));
            // With Days = 2, old.sql at 2.5 days is expired and recent.sql at 1.5 days is not, so
            // the next backup deletes only old.sql.
            PutFile("old.sql", 2.5);
            PutFile("recent.sql", 1.5);
            CultureInfo culture = CultureInfo.CurrentCulture;
            // a culture that writes the day before the month
            CultureInfo.CurrentCulture = new CultureInfo("en-GB");
            try
            {
                string output = Tools.Run("backup", _jobFile, "1", Tools.LocalFile("db2.sql", "x"));

                Assert.Contains("Deleted Box:old.sql", output);
                Assert.Equal(new[] {"db.sql", "db2.sql", "recent.sql"}, Tools.ListedNames(_jobFile, "", "*").OrderBy(x => x));
                // The expected date uses the same culture's short date pattern. With en-GB, a day
                // and month swapped in the program's output would fail the match.
                Assert.Contains("recent.sql\tFile\t" + DateTime.Now.AddDays(-1.5).ToString("d"), Tools.Run("list", _jobFile, "1", "", "recent.sql"));
            }
            finally
            {
                // Restored in finally so the culture change does not leak into later tests, even
                // when an assertion fails.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void BackingUpTheSameNameAgainStoresANewVersion()
        {
            // A guid name keeps StoredItem's lookup by name to this one item.
            string name = "v" + Guid.NewGuid().ToString("N") + ".sql";
            Tools.Run("backup", _jobFile, "1", Tools.LocalFile(name, "one"));
            string localFile = Tools.LocalFile(name, "three");
            Tools.Run("backup", _jobFile, "1", localFile);

            Assert.Equal(new[] {name}, Tools.ListedNames(_jobFile, "", "*"));
            // The second backup of the same name adds a version to the existing item instead of a
            // second item. That shows as one listed name and versions 2, and verify matches the
            // newer content.
            Assert.Equal(2, (int)StoredItem(name)["versions"]);
            Assert.Contains("Verified", Tools.Run("verify", _jobFile, "1", localFile));
        }

        [Fact]
        public void VerifyReportsADifferentSizeAndAMissingFile()
        {
            string localFile = Tools.LocalFile("db.sql", "12345");
            Tools.Run("backup", _jobFile, "1", localFile);
            File.WriteAllText(localFile, "1234567");

            Assert.Contains("The size of the remote file db.sql differs from that of the local file db.sql.",
                            Tools.Run("verify", _jobFile, "1", localFile));
            // Passing a remote name that was never uploaded gives a not-found message rather than
            // a size comparison.
            Assert.Contains("The file nested/db.sql was not found.", Tools.Run("verify", _jobFile, "1", localFile, "nested/db.sql"));
        }

        [Fact]
        public void DeleteRemovesTheFileFromTheFolderAndTheTrash()
        {
            string name = "d" + Guid.NewGuid().ToString("N") + ".sql";
            Tools.Run("backup", _jobFile, "1", Tools.LocalFile(name, "a"));
            Tools.Run("backup", _jobFile, "1", Tools.LocalFile("b.sql", "b"));

            Tools.Run("delete", _jobFile, "1", name);

            Assert.Equal(new[] {"b.sql"}, Tools.ListedNames(_jobFile, "", "*"));
            // StoredItem returning null shows that no item of this name is left in the service's
            // item list, not only in the folder listing.
            Assert.Null(StoredItem(name));
        }

        [Fact]
        public void DestinationTestPasses()
        {
            Assert.Contains("Box destination test: The Box destination works.", Tools.Run("test", _jobFile, "1"));
            Assert.Empty(Tools.ListedNames(_jobFile, "", "*"));
        }

        [Fact]
        public void AnExpiringTokenIsRefreshedAndStored()
        {
            IConfigurationInfo<IDestinationConfiguration> info = _configuration.ConfigurationInfo;
            string accessToken = info.LoadExternalCommonData("Info.AccessToken", null);
            string refreshToken = info.LoadExternalCommonData("Info.RefreshToken", null);
            // Moving the stored expiry to 10 minutes ahead makes the token count as expiring, so
            // the listing below must refresh it. The checks expect a new access token, an expiry
            // over 50 minutes away, and the old refresh token refused with 400 once it has been
            // used.
            info.SaveExternalCommonData("Info.AccessTokenExpirationUtc", DateTime.UtcNow.AddMinutes(10).ToString("s"));

            Assert.Empty(Tools.ListedNames(_jobFile, "", "*"));

            Assert.NotEqual(accessToken, info.LoadExternalCommonData("Info.AccessToken", null));
            Assert.True(DateTime.Parse(info.LoadExternalCommonData("Info.AccessTokenExpirationUtc", null)) > DateTime.UtcNow.AddMinutes(50));
            var refused = Assert.Throws<WebException>(() => RequestToken("refresh_token", "refresh_token", refreshToken));
            Assert.Equal(HttpStatusCode.BadRequest, ((HttpWebResponse)refused.Response).StatusCode);
        }

        [Fact]
        public void AnErrorReplyGivesTheServiceMessage()
        {
            // A file named clash is backed up to the root, so the next backup into the path clash
            // collides with it. The 409 reply surfaces as the inner exception's message, carrying
            // Box's error code and text.
            Tools.Run("backup", _jobFile, "1", Tools.LocalFile("clash", "a file, not a folder"));

            var exception = Assert.Throws<DestinationException>(() => Tools.Run("backup", _jobFile, "1", Tools.LocalFile("db.sql", "x"), "clash"));
            Assert.StartsWith("Box replied with error 409 (item_name_in_use): Item with the same name already exists See http",
                              exception.InnerException.Message);
        }

        [Fact]
        public void TheConfigurationControlEditsTheLastConfigurationItIsGiven()
        {
            // A second signed-in configuration with its own path; the control is handed both and
            // must show the last one.
            var other = new BoxcomDestinationConfiguration {Path = "other"};
            other.SaveAuthToken(JObject.Parse(RequestToken("authorization_code", "code", SignInCode())));
            var control = (IConfigurationControl)_configuration.ConfigurationControl;
            control.Configuration = _configuration;
            control.Configuration = other;

            Assert.Equal("other", ((Control)control).Controls.Find("pathTextBox", true).Single().Text);
            other.Path = "//";
            // UpdateConfiguration works on the last configuration given, and a path of "//" set on
            // it comes out empty.
            control.UpdateConfiguration();
            Assert.Equal("", other.Path);
        }

        [Fact]
        public void WithoutATokenTheConsistencyCheckReportsAuth()
        {
            // Overwrites the job with a configuration holding no token, so the text output carries
            // the AlertOnly auth message.
            Tools.SaveJob(_jobFile, new BoxcomDestinationConfiguration {Path = _path});

            Assert.Contains("AlertOnly auth: The Box account is not authorized", Tools.Run("text", _jobFile));
        }
    }
}
