using System;
using System.IO;
using System.Xml;
using MySqlBF.Net;
using Net.Tortevik.BackupCore.Business;
using Net.Tortevik.BackupCore.Legacy;
using Net.Tortevik.BackupCore.Settings;
using Net.Tortevik.BackupCore.XSerialization;

namespace MySqlBF
{
    /// <summary>
    /// The program's start: one command per job, each run on a job file.
    /// </summary>
    public static class Program
    {
        public const int JobVersion = 1;

        private const string Usage = @"Commands:
  smtp JOB SERVER PORT USER PASSWORD FROM TO SSL SERVICE   keeps the job's mail settings (SSL, SERVICE: true/false)
  mail JOB SUBJECT BODY                                    sends the job's report mail
  testsmtp JOB                                             tests the job's SMTP settings
  weblog SUBJECT BODY                                      sends a web log
  feedback TEXT                                            sends feedback";

        public static int Main(string[] args)
        {
            try
            {
                Run(args);
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }

        public static void Run(string[] args)
        {
            var settings = new Settings(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MySqlBF", "Settings.xml"));
            switch (args.Length > 0 ? args[0] : string.Empty)
            {
                case "smtp":
                    Job job = File.Exists(args[1]) ? LoadJob(args[1]) : new Job();
                    job.Smtp = new SmtpInfo
                                   {
                                       SmtpServer = args[2],
                                       SmtpPort = int.Parse(args[3]),
                                       SmtpUser = args[4],
                                       SmtpPassword = args[5],
                                       AddressFrom = args[6],
                                       AddressTo = args[7],
                                       EnableSsl = bool.Parse(args[8])
                                   };
                    job.SendThroughMailService = bool.Parse(args[9]);
                    SaveJob(args[1], job);
                    break;
                case "mail":
                    job = LoadJob(args[1]);
                    EMail.SendEmail(job.Smtp, args[2], args[3], job.SendThroughMailService, settings, Environment.UserName);
                    Console.WriteLine("Mail sent to {0}", job.Smtp.AddressTo);
                    break;
                case "testsmtp":
                    ISmtpInfo smtp = LoadJob(args[1]).Smtp;
                    int code = EMail.TestSmtp(smtp.SmtpServer, smtp.SmtpPort, smtp.SmtpUser, smtp.SmtpPassword, smtp.EnableSsl);
                    Console.WriteLine(code == 0 ? "SMTP settings are correct" : EMail.ResolveSmtpError(code));
                    break;
                case "weblog":
                    EMail.SendWebLog(args[1], args[2], settings, Environment.UserName);
                    break;
                case "feedback":
                    EMail.SendFeedback(args[1], settings, Environment.UserName);
                    break;
                default:
                    Console.WriteLine(Usage);
                    break;
            }
        }

        public static Job LoadJob(string fileName)
        {
            using (XmlReader reader = XmlReader.Create(fileName))
            {
                return CreateSerializer().ReadXml<Job>(reader);
            }
        }

        public static void SaveJob(string fileName, Job job)
        {
            using (XmlWriter writer = XmlWriter.Create(fileName, new XmlWriterSettings {Indent = true}))
            {
                CreateSerializer().WriteXml(writer, job);
            }
        }

        private static XdSerializer CreateSerializer()
        {
            var serializer = new XdSerializer();
            serializer.DocumentTransformer = new DefaultDocumentTransformer(serializer, new JobTransformersProvider())
                                                 {
                                                     CurrentVersion = JobVersion,
                                                     RootAttributeNamespace = XdSerializer.TortevikNamespace,
                                                     RootAttributeNamespaceValue = XdSerializer.TortevikSpace,
                                                     VersionAttributeName = "version"
                                                 };
            return serializer;
        }
    }
}
