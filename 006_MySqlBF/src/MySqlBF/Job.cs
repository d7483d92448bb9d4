using System.Xml.Serialization;
using Net.Tortevik.BackupCore.Business;

namespace MySqlBF
{
    /// <summary>
    /// A backup job as the job file keeps it.
    /// </summary>
    public class Job
    {
        /// <summary>
        /// Where the job's report mail goes.
        /// </summary>
        [XmlElement("Smtp")]
        public SmtpInfo Smtp { get; set; }

        /// <summary>
        /// Sends the report through the mail web service instead of the SMTP server.
        /// </summary>
        [XmlAttribute("SendThroughMailService")]
        public bool SendThroughMailService { get; set; }
    }
}
