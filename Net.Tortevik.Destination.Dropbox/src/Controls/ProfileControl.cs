using System;
using System.ComponentModel;
using System.Windows.Forms;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Utils;

namespace Net.Tortevik.Destination.Dropbox.Controls {
  /// <summary>
  /// Shows the name of the signed-in Dropbox account; the button signs in with another account.
  /// </summary>
  public partial class ProfileControl : UserControl {
    public ProfileControl() {
      InitializeComponent();
    }

    private DropboxDestination _destination;
    public DropboxDestination Destination {
      get {
        return _destination;
      }
      set {
        if (_destination != value) {
          _destination = value;
          if (_destination != null) {
            UpdateProfileAsync();
          }
        }
      }
    }

    /// <summary>Raised once the sign-in page for another account is open, with its request token.</summary>
    public event EventHandler<AppAuthorizationEventArgs> AppAuthorization;

    /// <summary>
    /// Reads the profile on a background thread; a failure is shown instead of the name and kept
    /// as the destination's "auth:error:local" message.
    /// </summary>
    public void UpdateProfileAsync() {
      var destination = Destination;
      var worker = new BackgroundWorker();
      worker.DoWork += (sender, args) => {
        args.Result = (destination.Configuration.ConfigurationInfo as DropboxConfigurationInfo).UserProfile?.DisplayName;
      };
      worker.RunWorkerCompleted += (sender, args) => {
        if (args.Error != null) {
          var message = ExceptionTool.GetFullMessage(args.Error);
          nameLabel.Text = message;
          destination.Consistency.PostAddConsistencyMessage(
            new DefaultConsistencyMessage("auth:error:local", ConsistencyType.Error, message));
        } else {
          nameLabel.Text = args.Result as string;
        }
      };
      nameLabel.Text = string.Empty;
      worker.RunWorkerAsync();
    }

    private void OnChangeButtonClick(object sender, EventArgs e) {
      AuthorizeControl.RequestAuthorization(this, AppAuthorization);
    }
  }
}
