/*
 * Presents a Dropbox backup destination whose display text names the account and the target
 * folder. The text is recomputed on a BackgroundWorker when a configuration is attached, and again
 * whenever its token or secret changes to two non-empty values. The worker reads the profile from
 * DropboxConfigurationInfo, which may fetch it over the network, and the full path from
 * DropboxDestinationFiles. A failed evaluation is reported as a consistency message, and the text
 * becomes an error hint. Connection, consistency, files and test objects are supplied through
 * factory overrides.
 */
using System;
using System.ComponentModel;
using Spring.Social.Dropbox.Api;
using Net.Tortevik.Destination.Data;
using Net.Tortevik.Destination.Dropbox.Business;
using Net.Tortevik.Destination.Dropbox.Resources;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Utils;

namespace Net.Tortevik.Destination.Dropbox
{
    public sealed class DropboxDestination : BackupDestinationBase
    {
        private string _text;
        private BackgroundWorker _textWorker;
        /// <summary>
        /// One message object is reused for every evaluation: its text is replaced, then it is
        /// posted for removal on success or for addition on failure.
        /// </summary>
        internal IConsistencyMessage TextErrorMessage;

	    public DropboxDestination()
        {
            // Name is set here because Text falls back to it when the credentials are cleared.
            InitializeInstance(this);

            // A hard consistency message whose text stays empty until an evaluation fails.
            TextErrorMessage = new DefaultConsistencyMessage("text:error:local-dst", ConsistencyType.HardConsistency,
                                                                          string.Empty);
        }

        private static void InitializeInstance(DropboxDestination destination)
        {
            destination.Name = "Dropbox";
        }

        public override string Text
        {
            get
            {
                return _text;
            }
            protected set
            {
                if (_text != value)
                {
                    _text = value;
                    RaisePropertyChanged("Text");
                }
            }
        }

        private string EvaluateText()
        {
            // False only when both token and secret are empty; then the not-set text is returned
            // without any request.
            if (Configuration.ConfigurationInfo.IsSet)
            {
                var configurationInfo = Configuration.ConfigurationInfo as DropboxConfigurationInfo;

                // Both casts use as, so a null here shows up as an exception inside the try below
                // and is reported like a failed request.
                var destinationFiles = Files as DropboxDestinationFiles;

                string result;
                try
                {
                    // This may block on a network call, which is why it runs on the worker thread.
                    // With only one credential set the profile is null, and reading DisplayName
                    // throws into the catch.
                    var userProfile = configurationInfo.UserProfile;

                    var path = destinationFiles.GetFullPath();

                    result = string.Format(LocalStrings.DropboxText01, userProfile.DisplayName, path);

                    TextErrorMessage.Text = string.Empty;
                    Consistency.PostRemoveConsistencyMessage(TextErrorMessage);
                }
                catch (Exception ex)
                {
                    // After the cutoff, every failure shows the API-closed message instead of the
                    // exception's own text.
                    var message = DateTime.UtcNow >= ServiceConnection.Api1ClosedAt
                        ? Business.Resources.LocalStrings.DropboxApi1ClosedErrorMessage
                        : ExceptionTool.GetFullMessage(ex);

                    // The hint is returned rather than thrown, so the worker's completion takes
                    // the success branch and clears ErrorText; the detail is kept only in the
                    // consistency message.
                    result = LocalStrings.ErrorHint;

                    TextErrorMessage.Text = message;
                    Consistency.PostAddConsistencyMessage(TextErrorMessage);
                }

                return result;
            }

            return LocalStrings.DropboxConfigurationNotSetText;
        }

        /// <summary>
        /// Shows a progress text at once and fills the real text on completion; RunWorkerCompleted
        /// runs on the caller's synchronization context, so UI-bound properties are set on the UI
        /// thread when started from it. Only the latest worker sets the text and clears IsBusy.
        /// </summary>
        private void UpdateTextAsync()
        {
            IsBusy = true;

            var worker = new BackgroundWorker {WorkerSupportsCancellation = true};
            // Records the newest worker. Older workers are not cancelled, but their completion is
            // ignored by the check below.
            _textWorker = worker;

            worker.DoWork += ((sender, args) =>
            {
                try
                {
                    args.Result = EvaluateText();
                }
                catch (Exception ex)
                {
                    // The exception is stored as the result so the completion handler can test for
                    // it by type.
                    args.Result = ex;
                }
            });
            worker.RunWorkerCompleted += ((sender, args) =>
            {
                // Example: a credential change starts worker A, and a second change starts B. If A
                // finishes later, it returns here, and only B sets Text and clears IsBusy.
                if (worker != _textWorker) return;
                var error = args.Result as Exception;
                if (error != null) // error
                {
                    Text = LocalStrings.ErrorHint;
                    ErrorText = ExceptionTool.GetFullMessage(error);
                }
                else
                {
                    ErrorText = string.Empty;
                    Text = args.Result as string;
                }

                IsBusy = false;
            });

            // Set before starting, so the progress message shows while the worker runs; the
            // completion handler overwrites it.
            Text = LocalStrings.ConnectProgressMessage;
            worker.RunWorkerAsync();
        }

        public override string Name { get; protected set; }
        
        protected override IDestinationConnection CreateConnection()
        {
            return new DropboxDestinationConnection(this);
        }

        protected override IDestinationConsistency CreateConsistency()
        {
            return new DropboxDestinationConsistency(this);
        }

        protected override IDestinationFiles CreateDestinationFiles()
        {
            return new DropboxDestinationFiles(this);
        }

        protected override IDestinationTest CreateTest()
        {
            return new DropboxDestinationTest(this);
        }

        protected override void OnConfigurationChanging(IDestinationConfiguration configuration)
        {
            base.OnConfigurationChanging(configuration);

            if (configuration != null)
            {
                // Unsubscribes from the outgoing configuration, so its later edits no longer start
                // updates.
                configuration.PropertyChanged -= OnConfigurationPropertyChanged;
            }
        }

        protected override void OnConfigurationChanged(IDestinationConfiguration configuration)
        {
            base.OnConfigurationChanged(configuration);

            if (configuration != null)
            {
                configuration.PropertyChanged += OnConfigurationPropertyChanged;

                // Every newly attached configuration gets its text evaluated once.
                UpdateTextAsync();
            }
        }

        private void OnConfigurationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AccessToken" || e.PropertyName == "AccessSecret")
            {
                var configuration = sender as DropboxDestinationConfiguration;
                if (configuration != null)
                {
                    // A refresh needs both values; otherwise the text reverts to Name with no
                    // request.
                    if (!string.IsNullOrEmpty(configuration.AccessToken) && !string.IsNullOrEmpty(configuration.AccessSecret))
                    {
                        UpdateTextAsync();
                    }
                    else
                    {
                        Text = Name;
                    }
                }
                else
                {
                    // A sender of another type also resets the text to Name.
                    Text = Name;
                }
            }
        }

        private string _errorText;
        /// <summary>
        /// Set only by the worker's completion: the full exception message when evaluation threw,
        /// empty otherwise.
        /// </summary>
        public string ErrorText
        {
            get
            {
                return _errorText;
            }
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
