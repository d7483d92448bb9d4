/*
 * Represents the Google Drive backup destination and keeps two display strings, Text and
 * ErrorText, current for the user interface. Text is recomputed on a BackgroundWorker in three
 * cases: when a Google Drive configuration is attached, when its Path changes, and when that
 * configuration reports a new authorization. EvaluateText builds the string from the configuration
 * info's user info and the path. It also posts the add or removal of one reused consistency error
 * message. The Create overrides bind the connection, consistency, files and test objects to this
 * destination. DoCheckExecution waits until pending requests are gone and then enforces the
 * license level for job runs.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Com.Tortevik.Destination.GoogleDrive.Resources;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.License;
using Net.Tortevik.Destination.Utils;
using LicenseProvider = Net.Tortevik.Destination.License.LicenseProvider;

namespace Com.Tortevik.Destination.GoogleDrive
{
    public class GoogleDriveDestination : BackupDestinationBase
    {
        /// <summary>
        /// Minimum license level for this destination. It is compared with
        /// JobDescription.LicenseLevel both in DoCheckExecution and in
        /// GoogleDriveDestinationConsistency.
        /// </summary>
        internal const int LicenseLevel = 1;

        private string _text;
        private string _errorText;
        /// <summary>
        /// The most recently started text worker. Completion handlers compare themselves against
        /// it, so a result from an older worker is dropped.
        /// </summary>
        private BackgroundWorker _textWorker;

        public GoogleDriveDestination()
        {
            InitializeInstance(this);
            // One message object is reused for every evaluation, so the add and remove posts refer
            // to the same instance, and only its Text is rewritten each time.
            TextErrorMessage = new DefaultConsistencyMessage("text:error:local-dst", ConsistencyType.Error, string.Empty, 1);
        }

        private static void InitializeInstance(GoogleDriveDestination destination)
        {
            destination.Name = "Google Drive";
        }

        public override string Text
        {
            get { return _text; }
            protected set
            {
                // Raising only on a real change avoids a notification when a refresh produces the
                // same string as before.
                if (_text != value)
                {
                    _text = value;
                    RaisePropertyChanged("Text");
                }
            }
        }

        /// <summary>
        /// Runs inside the worker's DoWork. It returns the user's name, or the stored error
        /// message, followed by ": path" when a path is set. For example, name "Ann" with Path
        /// "Backups" gives "Ann: Backups". As side effects it sets ErrorText and TextErrorMessage
        /// and posts their consistency update.
        /// </summary>
        private string EvaluateText()
        {
            string text;
            IConfigurationInfo<IDestinationConfiguration> configurationInfo = base.Configuration.ConfigurationInfo;
            // When the configuration is not set, the result is the "not set" notice and ErrorText
            // is cleared, but the consistency message is neither added nor removed.
            if (configurationInfo.IsSet)
            {
                try
                {
                    var googleDriveConfigurationInfo = configurationInfo as GoogleDriveConfigurationInfo;
                    var userinfo = googleDriveConfigurationInfo.Userinfo;
                    if (userinfo != null)
                    {
                        // A stored user-info error becomes the short text. Its full message goes
                        // into the consistency error, and ErrorText shows only the generic hint.
                        if (userinfo.Error != null)
                        {
                            text = userinfo.Error.Message;
                            TextErrorMessage.Text = ExceptionTool.GetFullMessage(userinfo.Error);
                            Consistency.PostAddConsistencyMessage(TextErrorMessage);
                            ErrorText = LocalStrings.ErrorHint;
                        }
                        else
                        {
                            // With no error and no user info, all three branches end with the same
                            // cleared state and differ only in the name they show.
                            if (userinfo.Userinfo != null)
                            {
                                text = userinfo.Userinfo.Name;
                                TextErrorMessage.Text = string.Empty;
                                Consistency.PostRemoveConsistencyMessage(TextErrorMessage);
                                ErrorText = string.Empty;
                            }
                            else
                            {
                                text = string.Empty;
                                TextErrorMessage.Text = string.Empty;
                                Consistency.PostRemoveConsistencyMessage(TextErrorMessage);
                                ErrorText = string.Empty;
                            }
                        }
                    }
                    else
                    {
                        text = string.Empty;
                        TextErrorMessage.Text = string.Empty;
                        Consistency.PostRemoveConsistencyMessage(TextErrorMessage);
                        ErrorText = string.Empty;
                    }
                    var dstConfiguration = Configuration as GoogleDriveDestinationConfiguration;
                    // The path is appended after an error message too. For example, error
                    // "Timeout" with Path "X" gives "Timeout: X".
                    if (!string.IsNullOrEmpty(dstConfiguration.Path))
                    {
                        text += string.Format(": {0}", dstConfiguration.Path);
                    }
                }
                catch (Exception ex)
                {
                    var fullMessage = ExceptionTool.GetFullMessage(ex);
                    ErrorText = fullMessage;
                    text = LocalStrings.ErrorHint;
                    TextErrorMessage.Text = fullMessage;
                    Consistency.PostAddConsistencyMessage(TextErrorMessage);
                }
            }
            else
            {
                text = LocalStrings.GoogleDriveDestinationNotSet;
                ErrorText = string.Empty;
            }
            return text;
        }

        internal IConsistencyMessage TextErrorMessage { get; private set; }

        /// <summary>
        /// Refreshes Text without blocking the caller; IsBusy stays true until the completion
        /// handler of the latest worker runs, and only that worker sets Text.
        /// </summary>
        private void UpdateTextAsync()
        {
            // Busy is set before the worker starts and is cleared only by the completion handler
            // of the latest worker.
            IsBusy = true;
            var worker = new BackgroundWorker {WorkerSupportsCancellation = true};
            // Replacing the field makes every earlier worker stale. Those workers still run to the
            // end, but their completion is ignored.
            _textWorker = worker;
            worker.DoWork += (sender, args) =>
                {
                    try
                    {
                        args.Result = EvaluateText();
                    }
                    catch (Exception e)
                    {
                        // The exception is returned as the result instead of being rethrown, so
                        // the completion handler can tell it apart from a text result by its type.
                        args.Result = e;
                    }
                };
            worker.RunWorkerCompleted += (sender, args) =>
                {
                    // A newer refresh has started. Its own completion writes Text and clears
                    // IsBusy, so this one leaves both untouched.
                    if (worker != _textWorker) return;
                    var exception = args.Result as Exception;
                    if (exception != null)
                    {
                        Text = LocalStrings.ErrorHint;
                        ErrorText = ExceptionTool.GetFullMessage(exception);
                    }
                    else
                    {
                        // ErrorText stays as EvaluateText set it.
                        Text = args.Result as string;
                    }
                    IsBusy = false;
                };
            // The progress message is shown while the worker runs and is overwritten by the
            // completion handler.
            Text = LocalStrings.ConnectProgressMessage;
            worker.RunWorkerAsync();
        }

        #region Overrides of BackupDestinationBase

        public override string Name { get; protected set; }

        protected override IDestinationConnection CreateConnection()
        {
            return new GoogleDriveDestinationConnection(this);
        }

        protected override IDestinationConsistency CreateConsistency()
        {
            return new GoogleDriveDestinationConsistency(this);
        }

        protected override IDestinationFiles CreateDestinationFiles()
        {
            return new GoogleDriveDestinationFiles(this);
        }

        protected override IDestinationTest CreateTest()
        {
            return new GoogleDriveDestinationTest(this);
        }

        /// <summary>
        /// Polls every 250 ms, blocking the caller, until JobDescription has no active requests.
        /// Only in Job mode is the license level then required to reach LicenseLevel. For example,
        /// level 0 in Job mode returns false with a message naming the level-1 license and the
        /// upgrade URL. Other modes pass at any level.
        /// </summary>
        protected override bool DoCheckExecution(out string message)
        {
            var description = base.Configuration.JobDescription;
            while (description.ActiveRequests.Any())
            {
                System.Threading.Thread.Sleep(250);
            }
            if (description.ExecutionMode == ApplicationExecutionMode.Job && description.LicenseLevel < LicenseLevel)
            {
                message = string.Format(LocalStrings.LicenseErrorMessage0Upgrade1, LicenseProvider.GetLicenseName(LicenseLevel), description.UpgradeUrl);
                return false;
            }
            message = string.Empty;
            return true;
        }

        /// <summary>
        /// Detaches the handlers from the outgoing configuration so its events stop refreshing this
        /// destination. OnConfigurationChanged attaches the same pair.
        /// </summary>
        protected override void OnConfigurationChanging(IDestinationConfiguration configuration)
        {
            base.OnConfigurationChanging(configuration);
            var googleDriveConfiguration = configuration as GoogleDriveDestinationConfiguration;
            if (googleDriveConfiguration != null)
            {
                googleDriveConfiguration.PropertyChanged -= OnConfigurationPropertyChanged;
                googleDriveConfiguration.InitializeAuthorization -= OnInitializeAuthorization;
            }
        }

        /// <summary>
        /// Configurations of other types get no handlers and no text refresh.
        /// </summary>
        protected override void OnConfigurationChanged(IDestinationConfiguration configuration)
        {
            base.OnConfigurationChanged(configuration);
            var googleDriveConfiguration = configuration as GoogleDriveDestinationConfiguration;
            if (googleDriveConfiguration != null)
            {
                googleDriveConfiguration.PropertyChanged += OnConfigurationPropertyChanged;
                googleDriveConfiguration.InitializeAuthorization += OnInitializeAuthorization;
                UpdateTextAsync();
            }
        }

        #endregion

        #region Events handlers

        #region Handling of changing of the configuration properties

        /// <summary>
        /// Path is the only configuration property that EvaluateText reads, so other property
        /// changes do not trigger a refresh.
        /// </summary>
        private void OnConfigurationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Path")
            {
                UpdateTextAsync();
            }
        }

        #endregion

        /// <summary>
        /// The configuration raises this after the connection stores a new authorization, so the
        /// shown user name follows the new account.
        /// </summary>
        private void OnInitializeAuthorization(object sender, EventArgs e)
        {
            UpdateTextAsync();
        }

        #endregion

        /// <summary>
        /// Detailed error shown next to Text. It is empty when the last evaluation found no error.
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
    }
}
