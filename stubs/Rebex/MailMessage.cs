// Stand-in for Rebex.Mail (a paid library, not referenced): the message members the program sets.
namespace Rebex.Mail
{
    public class MailMessage
    {
        public string From { get; set; }

        /// <summary>One address or several, separated by commas.</summary>
        public string To { get; set; }

        public string Subject { get; set; }

        public string BodyText { get; set; }
    }
}
