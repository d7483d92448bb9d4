/*
 * Acts as the backup destination for the cloud service: it creates the connection, consistency,
 * files and test components and keeps a display Text naming the account and folder. Attaching a
 * configuration, a Path change or an authorization event recomputes the text on a
 * BackgroundWorker. A failure sets an error hint and posts an alert consistency message, and a
 * later success removes that message. OnConfigurationChanging detaches the handlers from the
 * outgoing configuration, and OnConfigurationChanged attaches them to the new one.
 */
using System;
using System.ComponentModel;
using Net.Tortevik.Destination.Boxcom.Resources;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Utils;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Back.Tests")]

namespace Net.Tortevik.Destination.Boxcom {
    public class BoxcomDestination : BackupDestinationBase {
        private string _text;
        private String _errorText;
        private BackgroundWorker _textWorker;

        public BoxcomDestination() {
            InitializeInstance(this);
            // The message starts with empty text; UpdateTextAsync fills it with the failure
            // message before posting it, or clears it before removing it.
            TextErrorMessage = new DefaultConsistencyMessage("text:error:local-dst", ConsistencyType.AlertOnly, string.Empty, Convert.ToInt32(Priority.Tiny));
        }

        private static void InitializeInstance(BoxcomDestination destination) {
            destination.Name = "Box";
        }

        public override String Text {
            get { return _text; }
            protected set {
                // Raises PropertyChanged only when the value actually changes.
                if (_text != value) {
                    _text = value;
                    RaisePropertyChanged("Text");
                }
            }
        }

        /// <summary>
        /// Builds the label from the user name and Path. For example, name "Owner" with Path
        /// "/backup" gives "Owner: /backup"; with no authorization, only "/backup"; with neither,
        /// an empty string. An unset destination gets the not-set text instead.
        /// </summary>
        private String EvaluateText() {
            String resultText;

            var cfg = Configuration as BoxcomDestinationConfiguration;
            if (cfg == null) {
                return string.Empty;
            }

			var cfgInfo = cfg.ConfigurationInfo as BoxcomConfigurationInfo;
            if (!cfgInfo.IsSet) {
                resultText = LocalStrings.DestinationNotSetText;
            } else {
                // User info is requested only when an access token exists, because fetching it may
                // call the remote service.
                var userInfo = cfgInfo.IsAuthorized() ? cfgInfo.GetUserInfo() : null;
                resultText = userInfo != null ? userInfo.Name : string.Empty;
                if (!string.IsNullOrEmpty(cfg.Path)) {
                    resultText += string.Format(resultText.Length > 0 ? ": {0}" : "{0}", cfg.Path);
                }
            }

            return resultText;
        }

        /// <summary>
        /// Runs EvaluateText off the UI thread because it can reach the remote service; IsBusy
        /// stays true until the completion handler of the latest worker runs, and only that
        /// worker sets the text.
        /// </summary>
        private void UpdateTextAsync() {
            IsBusy = true;

            var bw = new BackgroundWorker {WorkerSupportsCancellation = true};
            // Records the newest worker so that completions from older, superseded workers can be
            // recognised and ignored.
            _textWorker = bw;
            bw.DoWork += (sender, args) => {
                             try {
                                 // The exception is stored as the result rather than left to
                                 // args.Error, so the completion handler can tell failure from
                                 // success by the result's type.
                                 args.Result = EvaluateText();
                             } catch (Exception ex) {
                                 args.Result = ex;
                             }
                         };
            bw.RunWorkerCompleted += (sender, args) => {
                                          // A stale worker leaves Text and IsBusy alone; the
                                          // newest worker's completion sets them.
                                          if (bw != _textWorker) return;
                                          var ex = args.Result as Exception;
                                          if (ex != null) {
                                              Text = LocalStrings.ErrorHint;

                                              ErrorText = ex.GetFullMessage();
                                              TextErrorMessage.Text = ErrorText;
                                              // Posting shows the failure as an alert in the
                                              // destination's consistency list.
                                              Consistency.PostAddConsistencyMessage(TextErrorMessage);
                                          } else {
                                              ErrorText = String.Empty;
                                              Text = args.Result as string;

                                              TextErrorMessage.Text = string.Empty;
                                              // Success withdraws any alert left by an earlier
                                              // failure.
                                              Consistency.PostRemoveConsistencyMessage(TextErrorMessage);
                                          }

                                          IsBusy = false;
                                      };
            // The progress text stays visible until the worker's completion handler replaces it.
            Text = LocalStrings.ConnectionProgressMessage;
            bw.RunWorkerAsync();
        }

        #region Overrides

        /// <summary>
        /// Set to "Box" by InitializeInstance during construction.
        /// </summary>
        public override String Name { get; protected set; }

        protected override IDestinationConnection CreateConnection() {
            var connection = new BoxcomDestinationConnection(this);
            return connection;
        }

        protected override IDestinationConsistency CreateConsistency() {
            var result = new BoxcomDestinationConsistency(this);
            return result;
        }

        protected override IDestinationFiles CreateDestinationFiles() {
            var result = new BoxcomDestinationFiles(this);
            return result;
        }

        protected override IDestinationTest CreateTest() {
            var result = new BoxcomDestinationTest(this);
            return result;
        }

        protected override void OnConfigurationChanging(IDestinationConfiguration configuration) {
            base.OnConfigurationChanging(configuration);

            // Handlers come off the outgoing configuration so that it can no longer trigger text
            // updates for this destination.
            var cfg = configuration as BoxcomDestinationConfiguration;
            if (cfg != null) {
                cfg.PropertyChanged -= OnConfigurationPropertyChanged;
                cfg.InitializeAuthorization -= OnInitializeAuthorization;
            }
        }

        protected override void OnConfigurationChanged(IDestinationConfiguration configuration) {
            base.OnConfigurationChanged(configuration);

            var cfg = configuration as BoxcomDestinationConfiguration;
            if (cfg != null) {
                cfg.PropertyChanged += OnConfigurationPropertyChanged;
                cfg.InitializeAuthorization += OnInitializeAuthorization;
                // The text is refreshed immediately so that the label matches the newly attached
                // configuration.
                UpdateTextAsync();
            }
        }

        private void OnConfigurationPropertyChanged(Object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == "Path") {
                UpdateTextAsync();
            }
        }

        private void OnInitializeAuthorization(Object sender, EventArgs e) {
            // After authorization the label can show the user name, and the consistency check can
            // drop the unauthorized alert.
            UpdateTextAsync();
            Consistency.CheckConsistency();
        }

        #endregion

        /// <summary>
        /// Holds the full message of the last text-evaluation failure, is empty after a success,
        /// and notifies only when the value changes.
        /// </summary>
        public string ErrorText {
            get {
                return _errorText;
            }
            private set {
                if (_errorText != value) {
                    _errorText = value;
					RaisePropertyChanged("ErrorText");
                }
            }
        }

        internal IConsistencyMessage TextErrorMessage { get; private set; }
    }
}
