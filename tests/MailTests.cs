/*
 * Checks the mail side of the program: SMTP reports, reports sent through the web mail service,
 * the web-log and feedback addresses, SMTP login tests, and how job files store and read the SMTP
 * password. Most tests build a job file with the "smtp" command and then run another command on
 * it, or load it with Program.LoadJob. They check the result either by reading back what the local
 * SMTP sink or the mail service endpoint received, or by reading the saved XML text. Port, user
 * and password for the sink come from environment settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using MySqlBF;
using MySqlBF.Net;
using Net.Tortevik.BackupCore.Business;
using Net.Tortevik.BackupCore.Settings;
using Net.Tortevik.BackupCore.XSerialization;
using Xunit;

namespace Back.Tests
{
    public class MailTests
    {
        /// <summary>
        /// Calls the "smtp" command with positional arguments (server, port, user, password,
        /// sender, recipient, a "false" flag, then throughService) and returns the path of the job
        /// file it wrote. Each call gets its own temp folder, so tests never share a job file.
        /// </summary>
        private static string SaveSmtpJob(string password, string addressTo, bool throughService = false)
        {
            string jobFile = Tools.TempFile("job.xml");
            Tools.Run("smtp", jobFile, "127.0.0.1", Tools.Setting("SMTP_SINK_PORT"), Tools.Setting("SMTP_SINK_USER"),
                      password, "backup@example.test", addressTo, "false", throughService.ToString());
            return jobFile;
        }

        private static string SinkPassword
        {
            get { return Tools.Setting("SMTP_SINK_PASSWORD"); }
        }

        [Fact]
        public void ReportMailReachesTheSmtpSink()
        {
            // A GUID in the subject lets the assertion match only this run's message among
            // whatever the sink lists.
            string subject = "Report " + Guid.NewGuid();
            Tools.Run("mail", SaveSmtpJob(SinkPassword, "admin@example.test"), subject, "Backup done");

            string messages = Tools.Get("/smtp/messages");
            Assert.Contains("Subject: " + subject, messages);
            Assert.Contains("Backup done", messages);
        }

        [Fact]
        public void ReportMailThroughTheWebServiceCarriesTheLicenceKey()
        {
            var settings = new Settings(Tools.TempFile("Settings.xml"));
            settings.SetString("LicenseKey", "key-" + Guid.NewGuid());
            Job job = Program.LoadJob(SaveSmtpJob(SinkPassword, "admin@example.test", true));

            EMail.SendEmail(job.Smtp, "Service report", "Backup done", job.SendThroughMailService, settings, "user1");

            // Both JSON keys are matched together, in this order, to check that the licence key
            // from the given settings is sent right before the recipient address.
            Assert.Contains("\"guid\":\"" + settings.GetString("LicenseKey", null) + "\",\"address\":\"admin@example.test\"",
                            Tools.Get("/mailservice/messages"));
        }

        [Fact]
        public void WebLogAndFeedbackGoToTheirAddresses()
        {
            // The feedback body is the same mark plus "!", so each assertion can match only its
            // own message.
            string mark = Guid.NewGuid().ToString();
            Tools.Run("weblog", "Web log", mark);
            Tools.Run("feedback", mark + "!");

            string messages = Tools.Get("/mailservice/messages");
            // A web log keeps the subject it was given, but feedback always goes to the error
            // address with the fixed subject "errorlog".
            Assert.Contains("\"address\":\"" + EMail.WebLogMailAddress + "\",\"subject\":\"Web log\",\"body\":\"" + mark + "\"", messages);
            Assert.Contains("\"address\":\"" + EMail.ErrorMailAddress + "\",\"subject\":\"errorlog\",\"body\":\"" + mark + "!\"", messages);
        }

        [Fact]
        public void JobFileKeepsThePasswordEncrypted()
        {
            string jobFile = SaveSmtpJob("p@ss word", "admin@example.test");

            string text = File.ReadAllText(jobFile);
            // The encrypted attribute value starts with "SBFCode:", and the plain password must
            // not appear anywhere in the file, yet loading the job returns the password decrypted.
            Assert.Contains("SmtpPassword=\"SBFCode:", text);
            Assert.DoesNotContain("p@ss word", text);
            Assert.Equal("p@ss word", Program.LoadJob(jobFile).Smtp.SmtpPassword);
        }

        [Fact]
        public void EncryptedPasswordWrittenAsAnElementIsDecrypted()
        {
            string text = File.ReadAllText(SaveSmtpJob("p@ss word", "admin@example.test"));
            // Copies the encrypted value from the "SBFCode:" prefix up to the attribute's closing
            // quote, then writes it as a child element, so the element form is decrypted too.
            int start = text.IndexOf("SBFCode:");
            string jobFile = Tools.TempFile("element.xml");
            File.WriteAllText(jobFile, "<Job xmlns:tortevik=\"" + XdSerializer.TortevikSpace + "\" tortevik:version=\"1\"><Smtp><SmtpPassword>" +
                                       text.Substring(start, text.IndexOf('"', start) - start) + "</SmtpPassword></Smtp></Job>");

            Assert.Equal("p@ss word", Program.LoadJob(jobFile).Smtp.SmtpPassword);
        }

        /// <summary>
        /// Holds a decimal list that the XmlArray attributes name "Prices", with one "Price" item
        /// per value; it serves only for the round trip below.
        /// </summary>
        public class Prices
        {
            [XmlArray("Prices"), XmlArrayItem("Price", typeof (decimal))]
            public List<decimal> Items { get; set; }
        }

        [Fact]
        public void AnArrayOfValuesIsWrittenAndReadBack()
        {
            var file = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(file))
            {
                new XdSerializer().WriteXml(writer, new Prices {Items = new List<decimal> {1.5m, 2m}});
            }

            Prices prices = new XdSerializer().ReadXml<Prices>(XmlReader.Create(new StringReader(file.ToString())));
            Assert.Equal(new[] {1.5m, 2m}, prices.Items);
        }

        /// <summary>
        /// Two old-format cases are covered: no version attribute at all, and version 0. In both,
        /// the attribute values, including a password without the encryption prefix, must load as
        /// written.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData(" xmlns:tortevik=\"" + XdSerializer.TortevikSpace + "\" tortevik:version=\"0\"")]
        public void OldJobFileIsUpgradedAndRead(string version)
        {
            string jobFile = Tools.TempFile("old.xml");
            File.WriteAllText(jobFile, "<Job" + version + " SendThroughMailService=\"true\"><Smtp SmtpServer=\"mail.example.test\" SmtpPort=\"465\" SmtpPassword=\"plain\" /></Job>");

            Job job = Program.LoadJob(jobFile);

            Assert.True(job.SendThroughMailService);
            Assert.Equal("mail.example.test", job.Smtp.SmtpServer);
            Assert.Equal(465, job.Smtp.SmtpPort);
            Assert.Equal("plain", job.Smtp.SmtpPassword);
        }

        [Fact]
        public void TestSmtpPassesAndReportsAWrongPassword()
        {
            int port = int.Parse(Tools.Setting("SMTP_SINK_PORT"));
            string user = Tools.Setting("SMTP_SINK_USER");

            // TestSmtp returns 0 when the login succeeds and the server's reply code otherwise.
            // With a wrong password the sink answers 535, which ResolveSmtpError turns into
            // readable text.
            Assert.Equal(0, EMail.TestSmtp("127.0.0.1", port, user, SinkPassword, false));
            int code = EMail.TestSmtp("127.0.0.1", port, user, "wrong", false);
            Assert.Equal(535, code);
            Assert.Contains("Incorrect password or account name", EMail.ResolveSmtpError(code));
        }

        [Fact]
        public void TestSmtpReportsALoginTheServerRefuses()
        {
            // Port 0 lets the OS pick a free port, and the real port is read back from
            // LocalEndpoint when TestSmtp is called.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task.Run(() =>
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        var reader = new StreamReader(client.GetStream());
                        var writer = new StreamWriter(client.GetStream()) {AutoFlush = true, NewLine = "\r\n"};
                        writer.WriteLine("220 ready");
                        reader.ReadLine();
                        writer.WriteLine("250-ready\r\n250 SIZE");
                        reader.ReadLine();
                        writer.WriteLine("503 5.5.1 Authentication not enabled");
                    }
                });

            Assert.Equal(503, EMail.TestSmtp("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, "backup", "secret", false));
            listener.Stop();
        }

        [Fact]
        public void RejectedRecipientIsReported()
        {
            // Tools.Run does not catch errors, so the exception that Program.Run throws for the
            // refused recipient reaches Assert.Throws.
            var e = Assert.Throws<InvalidOperationException>(() =>
                Tools.Run("mail", SaveSmtpJob(SinkPassword, "nobody@elsewhere.test"), "Report", "Body"));

            Assert.StartsWith("The recipient(s) was rejected: nobody@elsewhere.test", e.Message);
        }

        [Fact]
        public void DamagedEncryptedPasswordIsRefused()
        {
            string jobFile = Tools.TempFile("damaged.xml");
            // The value has the encryption prefix but cannot be decrypted, and loading must throw
            // PasswordProtectionException instead of returning a password.
            File.WriteAllText(jobFile, "<Job xmlns:tortevik=\"" + XdSerializer.TortevikSpace +
                                       "\" tortevik:version=\"1\"><Smtp SmtpPassword=\"SBFCode:AAAA\" /></Job>");

            Assert.Throws<PasswordProtectionException>(() => Program.LoadJob(jobFile));
        }
    }
}
