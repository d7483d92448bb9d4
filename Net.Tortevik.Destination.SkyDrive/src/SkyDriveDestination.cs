/*
 * Presents a OneDrive destination on the Live API. It builds the connection, consistency, file and
 * test helpers and keeps a display text that shows the account and path. Whenever a
 * SkyDriveDestinationConfiguration is attached, its Path changes, or authorization is initialized,
 * UpdateTextAsync recomputes the text on a BackgroundWorker, because computing it can fetch a
 * token and the user's profile. On success the worker's result sets Text. On failure it shows an
 * error hint, fills ErrorText and posts TextErrorMessage to the consistency checker.
 * DoCheckExecution waits for outstanding job requests and then blocks trial runs whose license
 * level is below LicenseLevel.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.SkyDrive.Resources;
using Net.Tortevik.Destination.Utils;

namespace Net.Tortevik.Destination.SkyDrive
{
    /// <summary>
    /// Representation of the destination type for OneDrive.
    /// </summary>
    public class SkyDriveDestination : BackupDestinationBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SkyDriveDestination"/> class.
        /// </summary>
        public SkyDriveDestination()
        {
            InitializeInstance(this);
            // One message instance is reused, so posting it on each failure and removing it on
            // success toggles a single entry; its text is filled in when an error occurs.
            TextErrorMessage = new DefaultConsistencyMessage("text:error:local-dst", ConsistencyType.Error, string.Empty, 1);
        }

        private static void InitializeInstance(SkyDriveDestination destination)
        {
            destination.Name = "OneDrive";
        }

        public override string Name { get; protected set; }
        
        /// <summary>
        /// Gets destination text.
        /// </summary>
        public override string Text
        {
            get { return _text; }
            protected set
            {
                if (_text != value)
                {
                    _text = value;
                    RaisePropertyChanged("Text");
                }
            }
        }

        internal IConsistencyMessage TextErrorMessage { get; private set; }
        
        /// <summary>
        /// Gets destination error text.
        /// </summary>
        public string ErrorText
        {
            get { return _errorText; }
            private set
            {
                if (_errorText != value)
                {
                    _errorText = value;
                    RaisePropertyChanged("ErrorText");
                }
            }
        }
        
        private string EvaluateText()
        {
            // Runs on the worker thread. Example: with a stored token, profile name N and Path
            // "Backups", the result is "N: Backups"; set but not authorized with Path "Backups"
            // gives ": Backups"; not set gives the localized not-set text.
            var cfg = Configuration as SkyDriveDestinationConfiguration;
            if (cfg == null)
            {
                return string.Empty;
            }
            
            var configurationInfo = Configuration.ConfigurationInfo as SkyDriveConfigurationInfo;
            string result;
            if (configurationInfo.IsSet)
            {
                // GetUserInfo is skipped when no access token is stored, which leaves the name
                // part empty.
                var userInfo = configurationInfo.IsAuthorized()
                                   ? configurationInfo.GetUserInfo()
                                   : null;
                result = userInfo != null ? userInfo.Name : string.Empty;

                if (!string.IsNullOrEmpty(cfg.Path))
                {
                    result += string.Format(": {0}", cfg.Path);
                }
            }
            else
            {
                result = LocalStrings.DestinationNotSetText;
            }

            return result;
        }

        private void UpdateTextAsync()
        {
            // IsBusy stays true until the latest worker's RunWorkerCompleted, on both the success and
            // the error path; only that worker sets the text.
            IsBusy = true;
            var worker = new BackgroundWorker {WorkerSupportsCancellation = true};
            // The field is assigned before RunWorkerAsync, so each newer call supersedes any
            // worker still running.
            _textWorker = worker;
            worker.DoWork += (sender, args) =>
                                 {
                                     try
                                     {
                                         args.Result = EvaluateText();
                                     }
                                     catch (Exception e)
                                     {
                                         // Exceptions are returned as the result instead of
                                         // escaping, so the completion handler detects failure by
                                         // the result's type.
                                         args.Result = e;
                                     }
                                 };
            worker.RunWorkerCompleted += (sender, args) =>
                                             {
                                                 if (worker != _textWorker) return;
                                                 var exception = args.Result as Exception;
                                                 if (exception != null)
                                                 {
                                                     Text = LocalStrings.ErrorHint;
                                                     ErrorText = ExceptionTool.GetFullMessage(exception);
                                                     TextErrorMessage.Text = ErrorText;
                                                     // Posting adds an error entry to the destination's
                                                     // consistency state; the success branch posts its
                                                     // removal.
                                                     Consistency.PostAddConsistencyMessage(TextErrorMessage);
                                                 }
                                                 else
                                                 {
                                                     ErrorText = string.Empty;
                                                     
                                                     Text = args.Result as string;

                                                     TextErrorMessage.Text = string.Empty;
                                                     Consistency.PostRemoveConsistencyMessage(TextErrorMessage);
                                                 }

                                                 IsBusy = false;
                                             };

            // The progress text is set before the worker starts, so the completion handler's text
            // is the last one written.
            Text = LocalStrings.ConnectionProgressMessage;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Creates a connection for the destination.
        /// </summary>
        /// <returns>An instance of <see cref="IDestinationConnection"/>.</returns>
        protected override IDestinationConnection CreateConnection()
        {
            return new SkyDriveDestinationConnection(this);
        }

        /// <summary>
        /// Creates a consistency checker for the destination.
        /// </summary>
        /// <returns>An instance of <see cref="IDestinationConsistency"/>.</returns>
        protected override IDestinationConsistency CreateConsistency()
        {
            return new SkyDriveDestinationConsistency(this);
        }

        /// <summary>
        /// Creates a files controller for the destination.
        /// </summary>
        /// <returns>An instance of <see cref="IDestinationFiles"/>.</returns>
        protected override IDestinationFiles CreateDestinationFiles()
        {
            return new SkyDriveDestinationFiles(this);
        }

        /// <summary>
        /// Creates a tester for the destination.
        /// </summary>
        /// <returns>An instance of <see cref="IDestinationTest"/>.</returns>
        protected override IDestinationTest CreateTest()
        {
            return new SkyDriveDestinationTest(this);
        }

        /// <summary>
        /// Fires immediately before changing a destination configuration.
        /// </summary>
        /// <param name="configuration">A destination configuration.</param>
        protected override void OnConfigurationChanging(IDestinationConfiguration configuration)
        {
            // Handlers are detached from the outgoing configuration so that its later Path changes
            // or authorization no longer touch this destination's text.
            base.OnConfigurationChanging(configuration);

            var cfg = configuration as SkyDriveDestinationConfiguration;
            if (cfg != null)
            {
                cfg.PropertyChanged -= OnConfigurationPropertyChanged;
                cfg.InitializeAuthorization -= OnInitializeAuthorization;
            }
        }

        /// <summary>
        /// Fires immediately after changing a destination configuration.
        /// </summary>
        /// <param name="configuration">A destination configuration.</param>
        protected override void OnConfigurationChanged(IDestinationConfiguration configuration)
        {
            base.OnConfigurationChanged(configuration);

            var cfg = configuration as SkyDriveDestinationConfiguration;
            if (cfg != null)
            {
                cfg.PropertyChanged += OnConfigurationPropertyChanged;
                cfg.InitializeAuthorization += OnInitializeAuthorization;

                // The text is recomputed as soon as a configuration is attached, so a restored
                // configuration shows its account and path without any further change.
                UpdateTextAsync();
            }
        }

        private void OnConfigurationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Path")
            {
                UpdateTextAsync();
            }
        }

        private void OnInitializeAuthorization(object sender, EventArgs e)
        {
            UpdateTextAsync();
            // Re-checking consistency lets the unauthorized error clear once a token has been
            // stored.
            Consistency.CheckConsistency();
        }

        protected override bool DoCheckExecution(out string message)
        {
            // Polls every 250 ms until the job has no active requests, blocking the calling thread
            // with no time limit.
            var jobDescription = Configuration.JobDescription;
            while (jobDescription.ActiveRequests.Any())
            {
                System.Threading.Thread.Sleep(250);
            }

            // Only trial mode is gated: a trial below level 2 fails with a message that names the
            // required license and the upgrade link. Any other mode, or a level of 2 or more,
            // passes.
            if (jobDescription.ExecutionMode == ApplicationExecutionMode.Trial &&
                jobDescription.LicenseLevel < LicenseLevel)
            {
                message = string.Format(LocalStrings.LicenseErrorMessage0Upgrade1,
                                        License.LicenseProvider.GetLicenseName(LicenseLevel),
                                        jobDescription.UpgradeUrl);
                return false;
            }

            message = string.Empty;
            return true;
        }

        /// <summary>
        /// Minimum license level, compared against the job's level here and in
        /// SkyDriveDestinationConsistency.
        /// </summary>
        internal const int LicenseLevel = 2;
        
        private string _text;

        private string _errorText;

        /// <summary>
        /// The most recently started text worker; completions from earlier workers are discarded by
        /// comparing against it.
        /// </summary>
        private BackgroundWorker _textWorker;
    }
}
