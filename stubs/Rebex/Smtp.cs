// Stand-in for Rebex.Net's SMTP client (a paid library, not referenced): the members the program calls,
// doing the work through MailKit.
using System;
using MailKit;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using Rebex.Mail;

namespace Rebex.Net
{
    public enum SslMode
    {
        None,
        Implicit,
        Explicit
    }

    [Flags]
    public enum TlsCipherSuite
    {
        All = -1
    }

    [Flags]
    public enum TlsVersion
    {
        Any = -1
    }

    /// <summary>
    /// All three settings are stored but never read: Connect hands MailKit only the host, port and
    /// mode, so MailKit's own TLS defaults apply, unlike Rebex, which applies these settings.
    /// </summary>
    public class SmtpSettings
    {
        public TlsCipherSuite SslAllowedSuites { get; set; }

        public TlsVersion SslAllowedVersions { get; set; }

        public string SslServerName { get; set; }
    }

    public class SmtpRejectedRecipient
    {
        public string Address { get; set; }

        public Exception Error { get; set; }
    }

    public class SmtpException : Exception
    {
        private readonly SmtpRejectedRecipient[] _rejectedRecipients;

        public SmtpException(string message, Exception inner, params SmtpRejectedRecipient[] rejectedRecipients)
            : base(message, inner)
        {
            _rejectedRecipients = rejectedRecipients;
        }

        public SmtpRejectedRecipient[] GetRejectedRecipients()
        {
            return _rejectedRecipients;
        }
    }

    public class Smtp : IDisposable
    {
        private readonly SmtpClient _client = new SmtpClient();

        public Smtp()
        {
            Settings = new SmtpSettings();
        }

        public SmtpSettings Settings { get; private set; }

        public void Connect(string serverName, int serverPort, SslMode security)
        {
            Run(() => _client.Connect(serverName, serverPort,
                                      security == SslMode.None
                                          ? SecureSocketOptions.None
                                          : security == SslMode.Implicit
                                                ? SecureSocketOptions.SslOnConnect
                                                : SecureSocketOptions.StartTls));
        }

        public void Login(string userName, string password)
        {
            Run(() => _client.Authenticate(userName, password));
        }

        public void Send(MailMessage mail)
        {
            var message = new MimeMessage();
            message.From.Add(MailboxAddress.Parse(mail.From));
            message.To.AddRange(InternetAddressList.Parse(mail.To));
            message.Subject = mail.Subject;
            message.Body = new TextPart("plain") {Text = mail.BodyText};
            Run(() => _client.Send(message));
        }

        public void Dispose()
        {
            if (_client.IsConnected)
                _client.Disconnect(true);
            _client.Dispose();
        }

        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (SmtpCommandException e)
            {
                throw e.ErrorCode == SmtpErrorCode.RecipientNotAccepted
                          ? new SmtpException(e.Message, e, new SmtpRejectedRecipient {Address = e.Mailbox.Address, Error = e})
                          : new SmtpException(e.Message, e);
            }
            catch (Exception e) when (e is ProtocolException || e is AuthenticationException)
            {
                throw new SmtpException(e.Message, e);
            }
        }
    }
}
