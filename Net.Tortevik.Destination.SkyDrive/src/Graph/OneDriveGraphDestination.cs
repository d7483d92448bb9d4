/*
 * Defines the OneDrive backup destination. It names itself, builds the Graph connection,
 * consistency checker, file operations and test through factory overrides, and exposes a display
 * Text describing the signed-in user and the target path. Text is recomputed on a BackgroundWorker
 * when a SkyDrive configuration is attached, when its Path changes, or when authorization is
 * initialized. Handlers are unhooked in OnConfigurationChanging and hooked in
 * OnConfigurationChanged. A failure while computing Text becomes ErrorText plus a posted
 * consistency message. DoCheckExecution waits for pending job requests, then refuses Edge-mode
 * jobs licensed below LicenseLevel.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Net.Tortevik.Destination.Core;
using LicenseProvider = Net.Tortevik.Destination.License.LicenseProvider;
using Net.Tortevik.Destination.SkyDrive.Business;
using Net.Tortevik.Destination.Utils;
using Resources = Net.Tortevik.Destination.SkyDrive.Resources;

namespace Net.Tortevik.Destination.SkyDrive.Graph {

  public class OneDriveGraphDestination : BackupDestinationBase {

    public OneDriveGraphDestination() {
      InitializeInstance(this);
      
      // One message instance is kept for the destination's lifetime, so the later add and remove
      // posts always refer to the same object.
      TextErrorMessage = new DefaultConsistencyMessage("text:error:local-dst", ConsistencyType.Error, string.Empty, 1);
    }

    private static void InitializeInstance(OneDriveGraphDestination destination) {
      destination.Name = "OneDrive";
    }

    protected override IDestinationConnection CreateConnection() {
      return new OneDriveGraphConnection(this);
    }

    protected override IDestinationConsistency CreateConsistency() {
      return new SkyDriveDestinationConsistency(this);
    }

    protected override IDestinationFiles CreateDestinationFiles() {
      return new OneDriveGraphDestinationFiles(this);
    }

    protected override IDestinationTest CreateTest() {
      return new OneDriveGraphDestinationTest(this);
    }

    private string EvaluateText() {
      string result;
      // A configuration of another type yields an empty Text and no remote call.
      var destinationConfiguration = Configuration as SkyDriveDestinationConfiguration;
      if (destinationConfiguration == null) {
        return string.Empty;
      }

      var configurationInfo = Configuration.ConfigurationInfo as SkyDriveConfigurationInfo;
      if (configurationInfo.IsSet) {
        // User info is fetched only when authorized. Otherwise the name part is empty, and a set
        // Path yields text such as ": Backups". For an authorized user named U with Path
        // "Backups", the result is "U: Backups".
        var userInfo = configurationInfo.IsAuthorized() ? configurationInfo.GetUserInfo() : null;
        result = userInfo != null ? userInfo.Name : string.Empty;
        if (!string.IsNullOrEmpty(destinationConfiguration.Path)) {
          result += string.Format(": {0}", destinationConfiguration.Path);
        }
      } else {
        result = Resources.LocalStrings.DestinationNotSetText;
      }

      return result;
    }

    /// <summary>
    /// EvaluateText may call the remote service, so it runs on a worker thread; the completed
    /// handler of the latest worker sets Text and the error state.
    /// </summary>
    private void UpdateTextAsync() {
      // IsBusy stays true until the completed handler of the latest worker clears it.
      IsBusy = true;
      var worker = new BackgroundWorker { WorkerSupportsCancellation = true };
      // Remembering the newest worker lets older workers that finish late recognise they are stale
      // and drop their results.
      _textWorker = worker;
      worker.DoWork += (sender, args) => {
        try {
          args.Result = EvaluateText();
        } catch (Exception error) {
          args.Result = error;
        }
      };
      worker.RunWorkerCompleted += (sender, args) => {
        // A worker superseded by a later call changes nothing, including IsBusy, so the newest
        // result always wins.
        if (worker != _textWorker) return;
        var error = args.Result as Exception;
        if (error != null) {
          Text = Resources.LocalStrings.ErrorHint;
          ErrorText = error.GetFullMessage();

          TextErrorMessage.Text = ErrorText;
          Consistency.PostAddConsistencyMessage(TextErrorMessage);
        } else {
          ErrorText = string.Empty;

          Text = args.Result as string;

          TextErrorMessage.Text = string.Empty;
          Consistency.PostRemoveConsistencyMessage(TextErrorMessage);
        }
        IsBusy = false;
      };
      // Shown immediately while the worker runs, and replaced by the completed handler.
      Text = Resources.LocalStrings.ConnectionProgressMessage;
      worker.RunWorkerAsync();
    }

    public override string Name { get; protected set; }

    protected override void OnConfigurationChanging(IDestinationConfiguration configuration) {
      base.OnConfigurationChanging(configuration);

      var skyDriveDestinationConfiguration = configuration as SkyDriveDestinationConfiguration;
      if (skyDriveDestinationConfiguration != null) {
        skyDriveDestinationConfiguration.PropertyChanged -= OnConfigurationPropertyChanged;
        skyDriveDestinationConfiguration.InitializeAuthorization -= OnInitializeAuthorization;
      }
    }

    protected override void OnConfigurationChanged(IDestinationConfiguration configuration) {
      base.OnConfigurationChanged(configuration);

      var skyDriveDestinationConfiguration = configuration as SkyDriveDestinationConfiguration;
      if (skyDriveDestinationConfiguration != null) {
        skyDriveDestinationConfiguration.PropertyChanged += OnConfigurationPropertyChanged;
        skyDriveDestinationConfiguration.InitializeAuthorization += OnInitializeAuthorization;

        // Text is recomputed for each newly attached configuration, so the display never shows the
        // previous configuration's user or path.
        UpdateTextAsync();
      }
    }

    private void OnConfigurationPropertyChanged(object sender, PropertyChangedEventArgs e) {
      // Of all configuration properties, only a change to Path affects the displayed text.
      if (e.PropertyName == "Path") {
        UpdateTextAsync();
      }
    }

    private void OnInitializeAuthorization(object sender, EventArgs e) {
      UpdateTextAsync();
      // Authorization changes what EvaluateText can read, so Text and the consistency state are
      // both refreshed.
      Consistency.CheckConsistency();
    }

    public override string Text {
      get { return _text; }
      protected set {
        // The change notification is raised only when the value actually differs.
        if (_text != value) {
          _text = value;
          RaisePropertyChanged("Text");
        }
      }
    }

    public string ErrorText {
      get { return _errorText; }
      private set {
        if (_errorText != value) {
          _errorText = value;
          RaisePropertyChanged("ErrorText");
        }
      }
    }

    internal IConsistencyMessage TextErrorMessage { get; private set; }


    protected override bool DoCheckExecution(out string message) {

      var jobDescription = Configuration.JobDescription;
      // This polls every 250 ms with no time limit, blocking the calling thread until the job has
      // no active requests.
      while (jobDescription.ActiveRequests.Any()) {
        Thread.Sleep(250);
      }

      // The license check applies only in Edge mode. For example, a job at level 1 is rejected
      // with an upgrade message because 1 < 2.
      if ((jobDescription.ExecutionMode == ApplicationExecutionMode.Edge) && (jobDescription.LicenseLevel < LicenseLevel)) {

        message = string.Format(Resources.LocalStrings.LicenseErrorMessage0Upgrade1, LicenseProvider.GetLicenseName(LicenseLevel), jobDescription.UpgradeUrl);
        return false;

      }

      message = string.Empty;
      return true;
    }

    internal const int LicenseLevel = 2;

    private string _text;
    private string _errorText;
    private BackgroundWorker _textWorker;

  }

}
