using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Net.Tortevik.BackupCore.Business;
using Net.Tortevik.BackupCore.SendMail;
using Net.Tortevik.BackupCore.Settings;
using Net.Tortevik.Common;
using Rebex.Mail;
using Rebex.Net;

namespace MySqlBF.Net
{
    public class EMail
    {
        public const string SendMailUrl = "http://mailservice.example/SendMail.asmx";
        public const string WebLogMailAddress = "weblog@mailservice.example";
        public const string ErrorMailAddress = "errorlog@mailservice.example";

        /// <summary>
        /// SendMailUrl, or the address in MYSQLBF_SEND_MAIL_URL when that is set.
        /// </summary>
        private static string SendMailAddress
        {
            get { return Environment.GetEnvironmentVariable("MYSQLBF_SEND_MAIL_URL") ?? SendMailUrl; }
        }

        /// <summary>
        /// One address, or several separated by a comma with optional spaces and no trailing comma;
        /// each address ends in a part of two or more letters, digits or colons.
        /// </summary>
        public static Regex RxMail = new Regex(@"^(([a-zA-Z0-9_'+*$%\^&!\.\-])+\@(([a-zA-Z0-9\-])+\.)+([a-zA-Z0-9:]{2,4})+\s*,{1}\s*)*([a-zA-Z0-9_'+*$%\^&!\.\-])+\@(([a-zA-Z0-9\-])+\.)+([a-zA-Z0-9:]{2,4})+$");

        public static void SendEmail(ISmtpInfo smtp, string subject, string body, bool sendThroughMailService, Settings settings, string userId)
        {
            if (smtp == null)
            {
                throw new ArgumentNullException("smtp", "smtp argument cannot be null");
            }
            smtp.AddressTo = smtp.AddressTo.Trim(',');
            // The mail service path uses only AddressTo from smtp; server, port, login and sender
            // are ignored.
            if (sendThroughMailService)
            {
                var data = LicenseData.GetLicenseData(settings);
                var key = data.LicenseKey;
                var remoteProvider = new SendMail
                {
                    Url = SendMailAddress
                };
                remoteProvider.SendGuidAndMachineNameWithLocalTime(key, smtp.AddressTo,
                                                                                subject,
                                                                                body, userId,
                                                                                Environment.MachineName, DateTime.Now);
            }
			else
			{
				using (Smtp email = new Smtp())
				{
                    email.Settings.SslAllowedSuites = TlsCipherSuite.All;
                    email.Settings.SslAllowedVersions = TlsVersion.Any;
                    // Set to the host being connected to, as TLS needs the server name for the
                    // certificate check.
                    email.Settings.SslServerName = smtp.SmtpServer;

                    try
                    {
                        SslMode mode = SslMode.Explicit;
                        // With SSL on, port 465 gets implicit TLS from the first byte; every other
                        // port, 587 included, connects in plain text and upgrades with STARTTLS.
                        if (smtp.EnableSsl)
                        {
                            switch (smtp.SmtpPort)
                            {
                                case 465:
                                    mode = SslMode.Implicit;
                                    break;
                                case 587:
                                    mode = SslMode.Explicit;
                                    break;
                                default:
                                    mode = SslMode.Explicit;
                                    break;
                            }
                        }
                        else
                        {
                            mode = SslMode.None;
                        }
                        email.Connect(smtp.SmtpServer, smtp.SmtpPort, mode);

                        // Login is skipped when no user is set; a user with an empty password
                        // still logs in.
                        if (!String.IsNullOrEmpty(smtp.SmtpUser))
                            email.Login(smtp.SmtpUser, smtp.SmtpPassword);

                        MailMessage msg = new MailMessage();
                        msg.From = smtp.AddressFrom;
                        msg.To = smtp.AddressTo;
                        msg.Subject = subject;
                        msg.BodyText = body;

                        email.Send(msg);
                    }
                    catch (SmtpException e)
                    {
                        // Rejections become an InvalidOperationException naming at most three
                        // recipients, each with the server's error when present; any other SMTP
                        // failure is rethrown unchanged.
                        SmtpRejectedRecipient[] rejectedRecipients = e.GetRejectedRecipients();
                        if (rejectedRecipients != null && rejectedRecipients.Length > 0)
                        {
                            throw new InvalidOperationException("The recipient(s) was rejected: " + string.Join(", ",
                                rejectedRecipients.Select(x => x.Error == null 
                                    ? x.Address
                                    : string.Format("{0}: {1}", x.Address, x.Error.Message))
                                    .Take(3).ToArray()));
                        }
                        throw;
                    }
                }
			}
		}

        /// <summary>
        /// Always goes through the mail service to the web log address, whatever a job's SMTP
        /// settings say.
        /// </summary>
        public static void SendWebLog(string subject, string body, Settings settings, string userId)
        {
            var data = LicenseData.GetLicenseData(settings);
            var key = data.LicenseKey;
            SendMail remoteProvider = new SendMail
            {
                Url = SendMailAddress
            };
            remoteProvider.SendGuidAndMachineNameWithLocalTime(key, WebLogMailAddress,
                                                                           subject,
                                                                           body, userId, Environment.MachineName,
                                                                           DateTime.Now);
        }

        public static void SendFeedback(string text, Settings settings, string userId)
        {
            SendMail remoteProvider = new SendMail
            {
                Url = SendMailAddress
            };
            var data = LicenseData.GetLicenseData(settings);
            remoteProvider.SendGuidAndMachineNameWithLocalTime(data.LicenseKey, ErrorMailAddress, "errorlog", text, userId,
                                                                           Environment.MachineName, DateTime.Now);
        }

        /// <summary>
        /// Only 334 and 535 get a text; any other code, -1 included, comes back as its bare number.
        /// </summary>
        public static string ResolveSmtpError(int errnum)
        {
            switch (errnum)
            {
                case 334:
                    return string.Format("Error {0} \r\n{1}", errnum, "Server require authentication");
                case 535:
                    return string.Format("Error {0} \r\n{1}", errnum, "Incorrect password or account name");
            }
            return errnum.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns 0 when the server accepts the login, otherwise the first unexpected reply code,
        /// or -1 for a reply without one. With ssl set it returns 0 without connecting.
        /// </summary>
        public static int TestSmtp(string server, int port, string username, string password, bool ssl)
        {
            if (ssl)
                return 0;
            using (TcpClient client = new TcpClient())
            {
                client.Connect(server, port);

                NetworkStream stream = client.GetStream();
                StreamWriter writer = new StreamWriter(stream);
                StreamReader reader = new StreamReader(stream);
                // EHLO is sent before the greeting is read, so the first line read is the
                // greeting, which must be 220.
                writer.WriteLine("EHLO " + server);
                writer.Flush();

                string response = reader.ReadLine();

                if (GetCode(response) != 220)
                    return GetCode(response);

                // AUTH LOGIN goes out before the EHLO reply is read; the loop below skips the
                // lines ahead of the 334 challenge.
                writer.WriteLine("AUTH LOGIN");
                writer.Flush();

                DateTime start = DateTime.Now;
                // skips the rest of the greeting and the EHLO reply: their lines are 2xx
                while (GetCode(response = reader.ReadLine()) / 100 == 2)
                {
                    // The limit is checked only after a line arrives, so a ReadLine that waits is
                    // not cut short. A closed stream gives null, code -1, which ends the loop.
                    if (DateTime.Now.Subtract(start).TotalSeconds > 5)
                        break;
                }
                if (GetCode(response) != 334)
                    return GetCode(response);

                // Username and password go as Base64 of their code page 1251 bytes; "user" is sent
                // as "dXNlcg==".
                writer.WriteLine(Convert.ToBase64String(Encoding.GetEncoding(1251).GetBytes(username)));
                writer.Flush();
                response = reader.ReadLine();
                if (GetCode(response) != 334)
                    return GetCode(response);

                writer.WriteLine(Convert.ToBase64String(Encoding.GetEncoding(1251).GetBytes(password)));
                writer.Flush();
                response = reader.ReadLine();
                // 235 is the reply to a successful login.
                if (GetCode(response) != 235)
                    return GetCode(response);

                return 0;
            }
        }

        private static int GetCode(string response)
        {
            // The code is the text before the first space or hyphen: "250-SIZE" gives 250, "235
            // Accepted" gives 235; null or non-numeric text gives -1.
            var codeText = (response ?? string.Empty).Split(' ', '-')[0];
            int code;
            if (Int32.TryParse(codeText, out code))
            {
                return code;
            }
            return -1;
        }
    }
}
