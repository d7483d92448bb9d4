namespace Net.Tortevik.BackupCore.Business
{
    /// <summary>
    /// Where and how a job's report mail is sent.
    /// </summary>
    public interface ISmtpInfo
    {
        string AddressTo { get; set; }

        string AddressFrom { get; }

        string SmtpServer { get; }

        int SmtpPort { get; }

        string SmtpUser { get; }

        string SmtpPassword { get; }

        bool EnableSsl { get; }
    }
}
