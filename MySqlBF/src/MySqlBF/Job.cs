using System.Collections.Generic;
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.Business;
using Net.Tortevik.Destination.Core;

namespace MySqlBF
{
    /// <summary>
    /// A backup job as the job file keeps it.
    /// </summary>
    public class Job
    {
        public Job()
        {
            Destinations = new List<IDestinationConfiguration>();
        }

        /// <summary>
        /// Where the job stores its backups; each item is read back as its own configuration type.
        /// </summary>
        [XmlArray("Destinations")]
        [XmlArrayItem("Destination")]
        public List<IDestinationConfiguration> Destinations { get; set; }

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
