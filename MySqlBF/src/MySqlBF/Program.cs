/*
 * Runs one command per call. The first argument picks the command and the rest are read by
 * position. Job files are read and written through one serializer setup: older file versions are
 * upgraded through XSLT steps, and each destination is tagged with its type name. Commands that
 * act on a single destination first load the job, build the Nth destination and wait until it is
 * idle, then open its connection around the work. Every loaded or newly created configuration gets
 * the shared trial JobDescription before it is used. Main turns any exception into its message on
 * standard error and exit code 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using MySqlBF.Net;
using Net.Tortevik.BackupCore.Business;
using Net.Tortevik.BackupCore.Legacy;
using Net.Tortevik.BackupCore.Settings;
using Net.Tortevik.BackupCore.XSerialization;
using Com.Tortevik.Destination.GoogleDrive;
using Net.Tortevik.Destination.AzureStorage;
using Net.Tortevik.Destination.Boxcom;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Dropbox;
using Net.Tortevik.Destination.SkyDrive;

namespace MySqlBF
{
    /// <summary>
    /// The program's start: one command per job, each run on a job file.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Passed as CurrentVersion to the document transformer, which gets its upgrade steps for
        /// older job files from JobTransformersProvider.
        /// </summary>
        public const int JobVersion = 1;

        /// <summary>
        /// The kinds of destination a job can hold, by the name the configure command takes.
        /// </summary>
        public static readonly Dictionary<string, Type> DestinationKinds = new Dictionary<string, Type>
            {
                {"azure", typeof (AzureStorageConfiguration)},
                {"box", typeof (BoxcomDestinationConfiguration)},
                {"dropbox", typeof (DropboxDestinationConfiguration)},
                {"googledrive", typeof (GoogleDriveDestinationConfiguration)},
                {"onedrive", typeof (SkyDriveDestinationConfiguration)}
            };

        /// <summary>
        /// The program runs as an unlicensed install.
        /// </summary>
        public static readonly JobDescription JobDescription = new JobDescription
            {
                ExecutionMode = ApplicationExecutionMode.Trial,
                LicenseLevel = 0,
                ProductName = "MySqlBF"
            };

        /// <summary>
        /// N counts from 1 in the order the destinations were added, so the first destination
        /// listed by text is 1.
        /// </summary>
        private const string Usage = @"Commands (N: the destination's number, as the text command lists it):
  smtp JOB SERVER PORT USER PASSWORD FROM TO SSL SERVICE   keeps the job's mail settings (SSL, SERVICE: true/false)
  mail JOB SUBJECT BODY                                    sends the job's report mail
  testsmtp JOB                                             tests the job's SMTP settings
  weblog SUBJECT BODY                                      sends a web log
  feedback TEXT                                            sends feedback
  configure JOB KIND                                       adds a destination of a KIND in a window
  text JOB                                                 lists the destinations with their consistency messages
  test JOB N                                               tests a destination
  backup JOB N FILE [FOLDER]                               backs a file up, verifies it, deletes expired backups
  list JOB N [PATH] [MASK]                                 lists remote files
  verify JOB N FILE [REMOTEPATH]                           compares a remote file with the local one
  delete JOB N REMOTEPATH                                  deletes a remote file";

        /// <summary>
        /// The configure command shows Windows Forms dialogs, which need a single-threaded
        /// apartment.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            try
            {
                // A missing argument (IndexOutOfRangeException), a bad number or boolean, and any
                // destination failure all end in the catch below.
                Run(args, Console.Out);
                return 0;
            }
            catch (Exception e)
            {
                // Only the top-level message is printed, without inner exceptions or stack trace.
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }

        public static void Run(string[] args, TextWriter output)
        {
            // Settings are read on every run from the user's application-data folder; only the
            // mail, weblog and feedback commands use them.
            var settings = new Settings(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MySqlBF", "Settings.xml"));
            // With no arguments, the empty string falls through to the default case, which prints
            // the usage text.
            switch (args.Length > 0 ? args[0] : string.Empty)
            {
                case "smtp":
                    // Creates the job file if it does not exist and keeps any destinations already
                    // in it, but replaces the whole Smtp element. For example, SSL "true" and
                    // SERVICE "False" give EnableSsl = true and SendThroughMailService = false,
                    // since bool.Parse ignores case.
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
                    // The job's own SendThroughMailService flag chooses between the web service
                    // and the SMTP server.
                    EMail.SendEmail(job.Smtp, args[2], args[3], job.SendThroughMailService, settings, Environment.UserName);
                    output.WriteLine("Mail sent to {0}", job.Smtp.AddressTo);
                    break;
                case "testsmtp":
                    ISmtpInfo smtp = LoadJob(args[1]).Smtp;
                    // A result of zero means the connection test passed; any other code is turned
                    // into text by ResolveSmtpError.
                    int code = EMail.TestSmtp(smtp.SmtpServer, smtp.SmtpPort, smtp.SmtpUser, smtp.SmtpPassword, smtp.EnableSsl);
                    output.WriteLine(code == 0 ? "SMTP settings are correct" : EMail.ResolveSmtpError(code));
                    break;
                case "weblog":
                    EMail.SendWebLog(args[1], args[2], settings, Environment.UserName);
                    break;
                case "feedback":
                    EMail.SendFeedback(args[1], settings, Environment.UserName);
                    break;
                case "configure":
                    job = File.Exists(args[1]) ? LoadJob(args[1]) : new Job();
                    // An unknown KIND throws KeyNotFoundException. The new configuration is empty
                    // apart from the JobDescription, which it gets before its control is built
                    // from it.
                    var configuration = (IDestinationConfiguration)Activator.CreateInstance(DestinationKinds[args[2]]);
                    configuration.JobDescription = JobDescription;
                    // Cancelling leaves the job file alone, so a job file that did not exist is
                    // not created.
                    if (ShowConfiguration(configuration) == DialogResult.OK)
                    {
                        job.Destinations.Add(configuration);
                        SaveJob(args[1], job);
                        // The destination was appended last, so the count is the N to use with it
                        // in later commands.
                        output.WriteLine("{0}. {1}", job.Destinations.Count, configuration.Name);
                    }
                    break;
                case "text":
                    job = LoadJob(args[1]);
                    for (int i = 0; i < job.Destinations.Count; i++)
                    {
                        // Creating a destination may start background work that changes Text, so
                        // the loop waits until IsBusy clears before printing.
                        IBackupDestination destination = job.Destinations[i].CreateDestination();
                        while (destination.IsBusy)
                        {
                            Thread.Sleep(100);
                        }
                        output.WriteLine("{0}. {1}: {2}", i + 1, destination.Name, destination.Text);
                        // CheckConsistency fills Messages, so it must run before they are read.
                        destination.Consistency.CheckConsistency();
                        foreach (IConsistencyMessage message in destination.Consistency.Messages)
                        {
                            output.WriteLine("   {0} {1}: {2}", message.Type, message.Code, message.Text);
                        }
                    }
                    break;
                case "test":
                    IDestinationTest test = GetDestination(args).Test;
                    test.Test();
                    output.WriteLine("{0}: {1}", test.TestTitle, test.TestSuccessfullyText);
                    break;
                case "backup":
                    // FOLDER is optional; null means the root of the destination.
                    Backup(GetDestination(args), new FileInfo(args[3]), args.Length > 4 ? args[4] : null, output);
                    break;
                case "list":
                    Connected(GetDestination(args), files =>
                        {
                            // PATH defaults to the empty string and MASK to "*". A file with null
                            // Attributes prints an empty date column, because a null format
                            // argument prints as nothing.
                            foreach (IRemoteFileInfo file in files.Search(args.Length > 3 ? args[3] : string.Empty, args.Length > 4 ? args[4] : "*"))
                            {
                                output.WriteLine("{0}\t{1}\t{2}", file.Name, file.Type,
                                                 file.Attributes != null ? file.Attributes.UpdatedDateTime : null);
                            }
                        });
                    break;
                case "verify":
                    Connected(GetDestination(args), files =>
                        {
                            var localFile = new FileInfo(args[3]);
                            string message;
                            // REMOTEPATH defaults to the local file's name. An empty or null
                            // message is printed as Verified.
                            files.VerifyFile(localFile, args.Length > 4 ? args[4] : localFile.Name, out message);
                            output.WriteLine(string.IsNullOrEmpty(message) ? "Verified" : message);
                        });
                    break;
                case "delete":
                    Connected(GetDestination(args), files => files.DeleteFile(args[3]));
                    break;
                default:
                    // Reached for an unknown command as well as for none.
                    output.WriteLine(Usage);
                    output.WriteLine("KIND: " + string.Join(", ", DestinationKinds.Keys));
                    break;
            }
        }

        /// <summary>
        /// Uploads the file under its own name into the remote folder (the root by default) once the
        /// destination may run, verifies it where asked, then deletes the backups beside it that the
        /// destination's KeepInfo no longer keeps.
        /// </summary>
        public static void Backup(IBackupDestination destination, FileInfo localFile, string remoteFolder, TextWriter output)
        {
            string message;
            // Refusing the run throws with the destination's own message before any connection is
            // opened.
            if (!destination.CheckExecution(out message))
            {
                throw new InvalidOperationException(message);
            }
            Connected(destination, files =>
                {
                    // Trailing separators are trimmed so the join below never doubles them. For
                    // example, with separator '/', FOLDER "Backups/" gives "Backups" and a file
                    // db.sql goes to "Backups/db.sql"; a null or "/" FOLDER gives "" and a path of
                    // just "db.sql".
                    string folder = (remoteFolder ?? string.Empty).TrimEnd(files.PathSeparator);
                    Func<string, string> inFolder = name => folder.Length == 0 ? name : folder + files.PathSeparator[0] + name;
                    string remotePath = inFolder(localFile.Name);
                    files.UploadFile(localFile, remotePath);
                    output.WriteLine("Uploaded {0}", files.GetDestinationTextToLog(remotePath));
                    // A failed verification throws here, so expired backups are not deleted. The
                    // connection is still closed by Connected.
                    if ((files.IsNeedToVerifyFile || destination.Configuration.CheckSizeAfterUploading) &&
                        !files.VerifyFile(localFile, remotePath, out message))
                    {
                        throw new InvalidOperationException(message);
                    }
                    // The folder is listed after the upload, so the new file is judged by KeepInfo
                    // too. DateTime.Now is read again for each file as the query is enumerated.
                    foreach (IRemoteFileInfo file in files.Search(folder, "*")
                        .Where(x => !destination.Configuration.KeepInfo.Keeps(x, DateTime.Now)))
                    {
                        // Search returns bare names, so each one is put back into the folder the
                        // same way the upload path was built.
                        string expired = inFolder(file.Name);
                        files.DeleteFile(expired);
                        output.WriteLine("Deleted {0}", files.GetDestinationTextToLog(expired));
                    }
                });
        }

        public static Job LoadJob(string fileName)
        {
            using (XmlReader reader = XmlReader.Create(fileName))
            {
                // The serializer picks each destination's concrete type from its Type attribute,
                // through the handler set up in CreateSerializer.
                Job job = CreateSerializer().ReadXml<Job>(reader);
                foreach (IDestinationConfiguration configuration in job.Destinations)
                {
                    // Each configuration read from the file is given the program's JobDescription
                    // before anything uses it.
                    configuration.JobDescription = JobDescription;
                }
                return job;
            }
        }

        public static void SaveJob(string fileName, Job job)
        {
            // XmlWriter.Create overwrites an existing file with the whole job.
            using (XmlWriter writer = XmlWriter.Create(fileName, new XmlWriterSettings {Indent = true}))
            {
                CreateSerializer().WriteXml(writer, job);
            }
        }

        private static XdSerializer CreateSerializer()
        {
            var serializer = new XdSerializer();
            // Files written with a lower version attribute are upgraded to JobVersion through the
            // XSLT steps before they are read.
            serializer.DocumentTransformer = new DefaultDocumentTransformer(serializer, new JobTransformersProvider())
                                                 {
                                                     CurrentVersion = JobVersion,
                                                     RootAttributeNamespace = XdSerializer.TortevikNamespace,
                                                     RootAttributeNamespaceValue = XdSerializer.TortevikSpace,
                                                     VersionAttributeName = "version"
                                                 };
            // Each destination element records its concrete type's full name so the item can be
            // read back as that type.
            serializer.WriteArrayItem += (sender, e) => e.Writer.WriteAttributeString("Type", e.Element.GetType().FullName);
            // Only the five types in DestinationKinds can be matched; any other Type attribute
            // gives a null result.
            serializer.GetArrayItemType += (sender, e) =>
                e.Result = DestinationKinds.Values.FirstOrDefault(x => x.FullName == e.Reader.GetAttribute("Type"));
            return serializer;
        }

        /// <summary>
        /// The destination once the work it starts in the background as it is created (a text lookup that may
        /// save refreshed tokens) has ended, so the job does not race it and the program does not end during it.
        /// </summary>
        private static IBackupDestination GetDestination(string[] args)
        {
            // N counts from 1, so "2" selects index 1. N of 0 or larger than the count throws
            // ArgumentOutOfRangeException.
            IBackupDestination destination = LoadJob(args[1]).Destinations[int.Parse(args[2]) - 1].CreateDestination();
            while (destination.IsBusy)
            {
                Thread.Sleep(100);
            }
            return destination;
        }

        /// <summary>
        /// Runs the action on the destination's files while its connection is open.
        /// </summary>
        private static void Connected(IBackupDestination destination, Action<IDestinationFiles> action)
        {
            // The connection is opened only for the action and closed in finally, even when the
            // action throws.
            destination.Connection.IsActive = true;
            try
            {
                action(destination.Files);
            }
            finally
            {
                destination.Connection.IsActive = false;
            }
        }

        /// <summary>
        /// Shows the configuration's control in a window; OK writes the control into the configuration.
        /// </summary>
        private static DialogResult ShowConfiguration(IDestinationConfiguration configuration)
        {
            Control control = configuration.ConfigurationControl;
            var configurationControl = (IConfigurationControl)control;
            // Setting Configuration first makes the control fill its fields (and, for Google
            // Drive, build its destination) before the window opens.
            configurationControl.Configuration = configuration;
            configurationControl.LicenseLevel = JobDescription.LicenseLevel;
            var okButton = new Button {Text = "OK", DialogResult = DialogResult.OK};
            var cancelButton = new Button {Text = "Cancel", DialogResult = DialogResult.Cancel};
            var buttons = new FlowLayoutPanel {Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36};
            // In a right-to-left flow the first control added sits rightmost, so Cancel is on the
            // right with OK to its left.
            buttons.Controls.AddRange(new Control[] {cancelButton, okButton});
            control.Dock = DockStyle.Fill;
            using (var form = new Form {Text = configuration.Name, AcceptButton = okButton, CancelButton = cancelButton})
            {
                // The window's client area is the control's size plus the 36-pixel button strip,
                // e.g. 460 x 260 becomes 460 x 296.
                form.ClientSize = new System.Drawing.Size(control.Width, control.Height + buttons.Height);
                form.Controls.Add(control);
                // Windows Forms docks the last-added control first, so the buttons take the bottom
                // strip before the Fill control takes what remains.
                form.Controls.Add(buttons);
                DialogResult result = form.ShowDialog();
                if (result == DialogResult.OK)
                {
                    // The control's values are written into the configuration only on OK, so
                    // Cancel leaves the configuration as created.
                    configurationControl.UpdateConfiguration();
                }
                return result;
            }
        }
    }
}
