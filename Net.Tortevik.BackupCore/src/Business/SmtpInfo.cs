/*
 * Holds a job's mail settings, each stored as an attribute of the job file's Smtp element. The
 * smtp command fills them, and the mail and testsmtp commands read them back.
 */
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;

namespace Net.Tortevik.BackupCore.Business
{
    /// <summary>
    /// The mail settings a job file holds; the password is stored encrypted.
    /// </summary>
    public class SmtpInfo : ISmtpInfo
    {
        public SmtpInfo()
        {
            // A new instance starts with port 25 until something sets another port.
            SmtpPort = 25;
        }

        [XmlAttribute("AddressTo")]
        public string AddressTo { get; set; }

        [XmlAttribute("AddressFrom")]
        public string AddressFrom { get; set; }

        [XmlAttribute("SmtpServer")]
        public string SmtpServer { get; set; }

        [XmlAttribute("SmtpPort")]
        public int SmtpPort { get; set; }

        [XmlAttribute("SmtpUser")]
        public string SmtpUser { get; set; }

        [XmlAttribute("SmtpPassword")]
        [XmlEncryption("SmtpPassword")]
        public string SmtpPassword { get; set; }

        [XmlAttribute("EnableSsl")]
        public bool EnableSsl { get; set; }
    }
}
